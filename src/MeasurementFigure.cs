/*
 * Links a measurement id and instance number to a drawing handle, with an optional FigureAnalysis,
 * a decimals count and a sign flag.
 */
using System;
using HostServices;

namespace HostServices
{
    public class MeasurementFigure
    {
        public MeasurementFigure()
        {
            FigAnalysis = null;
        }

        public Guid MsrmntId { get; set; }
        public int InstanceNo { get; set; }
        public UInt64 Handle { get; set; }
        public FigureAnalysis FigAnalysis { get; set; }
        public Int16 DecimalsNo { get; set; }
        public Boolean IsNegative { get; set; }
    }
}
