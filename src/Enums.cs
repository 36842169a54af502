namespace HostServices
{
    /// <summary>
    /// Node kinds in the drawings tree; values 11 and above are analysis nodes under sheets.
    /// </summary>
    public enum DrawingTreeNodeType
    {
        dtntNone = -1,
        dtntFolder = 100,
        dtntDrawing = 0,
        dtntMsrmntsSheet = 1,
        dtntRebarsSheet = 2,
        dtntIfcDoc = 3,
        // sheets analysis nodes
        dtntMsrmnt = 11, 
        dtntStrcrlElmnt = 12,
        dtntRebarElmnt = 13,
        dtntSubStrctrlElmnt = 14
    }

    public enum DrawingOperationMode
    {
        domIgnore = -1,
        domDrawing = 0,
        domMeasurementsSheet = 1,
        domRebarsSheet = 2,
        domIfc = 3
    }

    public enum FigDtlType
    {
        fdtNone = 0,
        fdtLength = 1,
        fdtArea = 2,
        fdtDimension = 3,
        fdtCount = 4
    }

    public enum FigItemAnalysisType
    {
        fiatCount = 0,
        fiatLength = 1,
        fiatArea = 2
    }

    // data types used in methods' parameters
    public enum DataItem
    {
        // library data
        None = 0,
        diCustomMeasurements = 1,
        diParameters = 2,
        diUnitAliases = 3,
        diShapes = 4,
        diShapeParams = 5,
        diShapeFormulae = 6,
        diShapesInStrctrlElmnts = 7,
        diStrctrlElmnts = 8,
        diRebarTypes = 9,
        diRebarSizes = 10,
        diDocSpecs = 11,
        // projects data
        diProject = 101,
        diProjectData = 102,
        diWBSMeasurementsTree = 103,
        diCategories = 104,
        diSheetsMeasurementsTree = 105,
        diWBS = 106,
        diSheets = 107,
        diMsrmnts2d = 108,
        diDrawings = 109,
        diMsrmntRebarElmntsWBS = 110,
        diMeasurementWPs = 111,
        diWPMeasurements = 112,
        diMeasurementInstances = 113,
        diMeasurementFigureAnalysis = 114,
        diMeasurementInstancesWPs = 115,
        diMsrmntRebarElements = 116,
        diMsrmntParams = 117,
        diMsrmntFormulae = 118,
        diRebarsTree = 119,
        diFolders = 120,
        diTreesEx = 121,
        diWBSMsrmntValues = 122,
        diMsrmnt2dWBS = 123,
        diWBSSubset = 124,
        diProjectGroups = 125,
        diProjectGroupItems = 126,
        diWBSRebars = 127,
        diMsrmntsRebars = 128,
        diIfcMsrmnts = 129,
        diIfcMsrmnt = 130,
        diIfcMsrmntVersions = 131,
        diIfcWBSMsrmnts = 132,
        // app mgmnt data
        diAMUsers = 1001,
        diGroups = 1002,
        diObjectsInUse = 1003,
        diObjectsStatus = 1004,
        diSettingCodes = 1005,
        diUL = 1006,
        diUserGroups = 1007,
        diUserSettings = 1008
    }

    // database tables
    public enum DBTbl
    {
        alcTblAll = 0, // all Alcyone tables in a Database
        alcPMDrawings = 1,
        alcPMFolders = 2,
        alcPMMeasurementCategs = 3,
        alcPMMeasurementFigureAnalysis = 4,
        alcPMMeasurementInstances = 5,
        alcPMMeasurementInstancesWPs = 6,
        alcPMMeasurements = 7,
        alcPMMeasurementWPs = 8,
        alcPMMsrmntFormulae = 9,
        alcPMMsrmntParams = 10,
        alcPMMsrmntRebarElements = 11,
        alcPMProjects = 12,
        alcPMWP = 13,
        alcTMTrees = 14,
        alcTMTreesEx = 15,
        alcPMGroups = 16,
        alcPMGroupItems = 17,
        alcPMIfcMsrmnts = 18,
        alcPMIfcMsrmntVersions = 19,
        alcPMMeasurementsInterfaceToAMP = 20,
        alcLIBDocSpecs = 21,
        alcLIBMeasurements = 22,
        alcLIBMeasurementsParams = 23,
        alcLIBRebarSizes = 24,
        alcLIBRebarTypes = 25,
        alcLIBShapeFormulae = 26,
        alcLIBShapeParams = 27,
        alcLIBShapes = 28,
        alcLIBShapesInStrctrlElmnts = 29,
        alcLIBStrctrlElmnts = 30,
        alcLIBUnitAliases = 31,
        alcAMUsers = 32,
        alcGroups = 33,
        alcObjectsInUse = 34,
        alcObjectsStatus = 35,
        alcSettingCodes = 36,
        alcUL = 37,
        alcUserGroups = 38,
        alcUserSettings = 39
    }

    // what type of database executable the client is using (must be same as in db)
    public enum ApplicationMode
    {
        illegal = -1,
        exnSQLServerCompact = 0,
        cxnSQLServer = 1,
        exnSQLServer = 2, // alcService for standard .NET applications
        exnSQLServerAce = 7,
        exnSQLServerAmp = 8,
        exnSQLServerSASSAmp = 9,
        // non available
        exnMdb = 4,
        ampMdb = 5,
        bzprcFirebird = 10,
        prjvSQLServer = 11
    }

    public static class FieldNames
    {
        public const string MsrmntGID = "MSRMNTGID";
        public const string MsrmntType = "MSRMNTType";
        public const string SheetGID = "SheetGID";
        public const string SheetTitle = "SheetTitle";
    }

    /// <summary>
    /// Kinds of measurement kept in MSRMNTType: the 2D kinds come first, up to rt2DNumerical, so
    /// that "MSRMNTType &lt;= rt2DNumerical" selects them; 2D takes 0 to 4 and rebars 100, the
    /// ranges that MsrmntType gives them.
    /// </summary>
    public enum MSRMNT
    {
        rt2DCustom = 0,
        rt2DLine = 1,
        rt2DPolygon = 2,
        rt2DCircle = 3,
        rt2DNumerical = 4,
        rtRebars = 100
    }

    /// <summary>
    /// Field sets of a drawing, asked for with "FieldsSpecId=n" in the fields to read.
    /// </summary>
    public enum DrawingReadingFieldsSpec
    {
        FieldsSpecId = 0,
        rdfOriginalDocInfo = 1
    }

    /// <summary>
    /// What LoadDrawingsEx returns: sheets titled with their drawing, or sheets with the drawing title.
    /// </summary>
    public enum ReturnWhat
    {
        dtSheets = 0,
        dtSheetsInDrawings = 1
    }
}
