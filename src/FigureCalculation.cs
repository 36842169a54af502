/*
 * Records one calculation for a figure: a length flag, a type string, the expression text and its
 * value. FigIsLen tests FigType for exactly "LEN", case-sensitively and separately from IsLength.
 */
using System;

namespace HostServices
{
    public class FigureCalculation
    {
        public bool IsLength { get; set; }
        public String FigType { get; set; }
        public String Expression { get; set; }
        public double Value { get; set; }
        public bool FigIsLen { get { return FigType == "LEN"; } }

        public FigureCalculation(bool isLength, String figureType, String expression, double value)
        {
            this.IsLength = isLength;
            this.FigType = figureType;
            this.Expression = expression;
            this.Value = value;
        }
    }
}
