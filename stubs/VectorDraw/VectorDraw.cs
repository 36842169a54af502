// Stand-in for the VectorDraw CAD engine, which is not rebuilt here: it holds only the figure
// types that HostServices names, with no drawing behaviour.
namespace VectorDraw.Professional.vdPrimaries
{
    /// <summary>A figure of a drawing.</summary>
    public class vdFigure
    {
    }
}

namespace VectorDraw.Professional.vdFigures
{
    /// <summary>A block reference placed in a drawing, used as a measurement label.</summary>
    public class vdInsert : VectorDraw.Professional.vdPrimaries.vdFigure
    {
    }
}
