/*
 * Holds shared constants: product titles and app ids, four-character drawing-tree node codes and a
 * layout code. It also holds one process-wide IHostServices instance. Callers assign exnServices
 * once, and any read before that is reported through ilLIB.ThrowExceptionSNH.
 * exnServicesInitialized lets code test for the instance without that report.
 * GetDrawingTreeNodeTypeStr converts a DrawingTreeNodeType to one of the node codes above.
 */
using ILVSLib.DataStores;
using System;

namespace HostServices
{
    public static class CommonInfo
    {
        public const string exnProductTitle = "ExtrAXION";
        public const string Professional = "Professional";
        public const string Trial = "Trial";
        public const string EmbeddedInAMP = "EmbeddedInAMP";

        #region ampExtraxion
        public const string ampAppId = "15CF5420-FF9D-4D8B-AE7D-3903AA643C82";
        public const string ampHYMProductTitle = "ampExtraxion";
        public const string ampKHYMProductTitle = "ampSSExtraxion";
        public const string ampTrialProductTitle = "ampExtraxionTrial";
        public const string ampSAProductTitle = "ampSAExtraxion";
        public const string ampSASSProductTitle = "ampSASSExtraxion";
        #endregion
        public const string cxnAppId = "A12E08D6-3C9F-4A48-9EC3-5575BE96C59C";
        public const string cxnProductTitle = "Constraxion";
        #region aceExtraxion
        public const string aceProductTitle = "aceExtraxion";
        #endregion
        #region bzprcExtraxion
        public const string bzprcProductTitle = "bzprcExtraxion";
        #endregion
        #region prjvExtraxion
        public const string prjvProductTitle = "prjvExtraxion";
        #endregion
        #region mumExtraxion
        public const string mumProductTitle = "mumExtraxion";
        public const string mumTrialProductTitle = "mumExtraxionTrial";
        #endregion
        #region QTOBooster
        public const string QTOBoosterAppId = "1D52A105-A16A-41B6-9DE9-BEDC17A167EE";
        public const string QTOBoosterProductTitle = "QTOBooster";
        public const string QTOBoosterTrialProductTitle = "QTOBoosterTrial";
        #endregion

        /// <summary>
        /// Node codes returned by GetDrawingTreeNodeTypeStr; B021 and B022 belong to the sheet node
        /// types, and B041 and B042 to the rebar node types.
        /// </summary>
        public const string TreeFldrType = "B001";
        public const string TreeDrngType = "B002";
        public const string TreeMsrmntsSheetType = "B021";
        public const string TreeRebarsSheetType = "B022";
        public const string TreeMsrmntType = "B003";
        public const string TreeStrcrlElmntType = "B004";
        public const string TreeRebarElmntType = "B041";
        public const string TreeRebarSubStrcrlElmntType = "B042";
        public const string TreeIfcMsrmntType = "B005";

        public const string ExnLayoutCode = "Extraxion";

        /// <summary>
        /// Stays null until the setter runs; assigning null through the setter puts the getter back
        /// into its reporting state.
        /// </summary>
        static IHostServices m_ExnServices = null;
        static public IHostServices exnServices
        {
            get
            {
                // Code that may run before set-up should test exnServicesInitialized rather than
                // read this property.
                if (m_ExnServices == null)
                    ILVSLib.ilLIB.ThrowExceptionSNH("ExnServices has not been initialized");
                return m_ExnServices;
            }

            set
            {
                m_ExnServices = value;
            }
        }

        static public bool exnServicesInitialized
        {
            get { return m_ExnServices != null; }
        }


        /// <summary>
        /// Covers nine enum members; any other value falls out of the switch and yields "", so
        /// callers cannot tell an unmapped value from an empty code.
        /// </summary>
        static public String GetDrawingTreeNodeTypeStr(DrawingTreeNodeType drawingTreeNodeType)
        {
            switch (drawingTreeNodeType)
            {
                case DrawingTreeNodeType.dtntFolder: return CommonInfo.TreeFldrType;
                case DrawingTreeNodeType.dtntDrawing: return CommonInfo.TreeDrngType;
                case DrawingTreeNodeType.dtntMsrmntsSheet: return CommonInfo.TreeMsrmntsSheetType;
                case DrawingTreeNodeType.dtntRebarsSheet: return CommonInfo.TreeRebarsSheetType;
                case DrawingTreeNodeType.dtntMsrmnt: return CommonInfo.TreeMsrmntType;
                case DrawingTreeNodeType.dtntStrcrlElmnt: return CommonInfo.TreeStrcrlElmntType;
                case DrawingTreeNodeType.dtntRebarElmnt: return CommonInfo.TreeRebarElmntType;
                case DrawingTreeNodeType.dtntSubStrctrlElmnt: return CommonInfo.TreeRebarSubStrcrlElmntType;
                case DrawingTreeNodeType.dtntIfcDoc: return CommonInfo.TreeIfcMsrmntType;
            }
            return "";
        }

        /// <summary>
        /// Public mutable static with a default of 1; every caller in the process shares and can
        /// change it.
        /// </summary>
        static public int userIsActiveLogInterval = 1;
    }
}
