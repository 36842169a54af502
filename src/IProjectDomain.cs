/*
 * Project contract giving an integer project type and a parameterised measurement analysis.
 */
namespace HostServices
{
    public interface IProjectDomain
    {
        int ProjType { get; }
        IMeasurementsAnalysis GetMeasurementAnalysis(MsrmntAnalysisParams prms);
    }
}
