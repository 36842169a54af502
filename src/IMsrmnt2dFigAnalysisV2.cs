/*
 * Interface for a figure's analysis that pairs expression strings with numeric values in C, L, A
 * and R variants, with a VectorDraw vdInsert label.
 */
using VectorDraw.Professional.vdFigures;

namespace HostServices
{
    public interface IMsrmnt2dFigAnalysisV2
    {
        FigItemAnalysisType FigItemAnlssType { get; set; }
        vdInsert Label { get; set; }
        /// <summary>
        /// ExprC and all four values are read-only here, while ExprL, ExprA and ExprR can also be
        /// set.
        /// </summary>
        string ExprC { get; }
        string ExprL { get; set; }
        string ExprA { get; set; }
        string ExprR { get; set; }
        double ValueC { get; }
        double ValueL { get; }
        double ValueA { get; }
        double ValueR { get; }
    }
}
