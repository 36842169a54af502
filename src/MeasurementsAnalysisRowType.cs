/*
 * Row kinds for a measurement analysis, numbered 0 to 5, with none as 0.
 */
namespace HostServices
{
    public enum MeasurementsAnalysisRowType
    {
        none = 0,
        group = 1,
        workItem = 2,
        measurement = 3,
        measurementInstance = 4,
        measurementFigure = 5
    }
}
