/*
 * Describes one node of an analysis tree that carries its own Id and a ParentId, a node type,
 * sign, quantities, expressions, label and path strings.
 */
using System;

namespace HostServices
{
    /// <summary>
    /// Explicit values 0 to 3 let an integer map straight to a node type.
    /// </summary>
    public enum Msrmnts2dAnalysisNodeTypeV2
    {
        antWbsItem = 0,
        antMsrmnt = 1,
        antInstnc = 2,
        antFigure = 3,
    };
    /// <summary>
    /// The tree shape comes only from ParentId values, because the node holds no collection of
    /// children.
    /// </summary>
    public interface IMsrmnts2dAnalysisNodeV2
    {
        Guid Id { get; set; }
        Guid ParentId { get; set; }
        Guid NodeId { get; set; }
        Msrmnts2dAnalysisNodeTypeV2 NodeType { get; set; }
        string L { get; set; }
        string LL { get; set; }
        string LR { get; set; }
        int Sign { get; set; }
        double MsrmnQnt { get; set; }
        string MsrmntExpression { get; set; }
        string WbsExpression { get; set; }
        string WbsFormulaParams { get; set; }
        double WbsQnt { get; set; }
        string Label { get; set; }
        FigItemAnalysisType FigItemAnlssType { get; set; }
        bool ChildrenSumDiffers { get; set; }
        string MsrmntPath { get; set; }

    }
}
