/*
 * Pairs a VectorDraw figure with an optional Bitmap, which starts null, and a list of
 * FigureCalculation entries that the constructor creates empty.
 */
using System.Drawing;
using System.Collections.Generic;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdFigures;

namespace HostServices
{
    public class FigureAnalysis
    {
        public vdFigure Fig { get; set; }
        public Bitmap Image { get; set; }
        public List<FigureCalculation> Calcs { get; set; }

        public FigureAnalysis(vdFigure fig)
        {
            this.Fig = fig;
            this.Calcs = new List<FigureCalculation>();
        }
    }
}
