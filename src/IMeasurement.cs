using System;
using System.Collections.Generic;
using System.Data;

namespace HostServices
{
    /// <summary>
    /// Common view of a measurement used by hosts and analysis code.
    /// </summary>
    public interface IMeasurement
    {
        // get type
        MsrmntClassType MsrmntClassType { get; }

        // get and set type id
        System.Guid MSRMNTGID { get; set; }

        // get and set category id
        int MSRMNTType { get; set; }

        // get and set description
        string MSRMNTDescr { get; set; }

        // get and set measurement value unit
        string MSRMNTUnit { get; set; }

        // get and set measurement value
        double MSRMNTValue { get; set; }

        // get and set measurement count
        double MSRMNTCount { get; set; }

        // get and set measurement length
        double MSRMNTLength { get; set; }

        // get and set measurement area
        double MSRMNTArea { get; set; }

        // get measurement category description
        string MeasurementCategDescr { get; }

        // return dataset for this measurement, or null
        DataSet MsrmntDataset { get; }

        // original measurement id (if different than MsrmntId)
        // in case of a copy/paste operation, for example
        System.Guid MsrmntIdOriginal { get; set; }

        // return added for modified root measurement, null otherwise
        DataRowState RootMsrmntRowState { get; }

        // updated wbs items
        List<MsrmntWBSItem> WBSItemsAffected { get; set; }
    }

    /// <summary>
    /// Builds analysis lists for one measurement; the lists are read after Build.
    /// </summary>
    public interface IMeasurementsAnalysis
    {
        List<MeasurementsAnalysisRow> MeasurementsList { get; }
        List<MeasurementsAnalysisRow> InstancesList { get; }
        List<MeasurementsAnalysisRow> WBSList { get; }
        List<MeasurementFigure> FiguresList { get; }

        void Build(IMeasurement msrmnt, Guid wpGID, bool createImages);
    }

}
