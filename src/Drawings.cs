using System;

using ILVSLib;

namespace HostServices
{
    public class DrawingsSaveParams
    {
        public string ExcludeFields { get; set; }
        public string IncludeFields { get; set; }
    }

    /// <summary>
    /// Every id starts as Guid.Empty and every flag as false.
    /// </summary>
    public class DrawingsLoadParams
    {
        public DrawingsLoadParams()
        {
            ProjGID = Guid.Empty;
            FolderId = Guid.Empty;
            DrngId = Guid.Empty;
            IfcModelId = Guid.Empty;
            SelectAllFields = false;
            SkipTreeEx = false;
            FieldsToLoad = null;
            LoadEmpty = false;
        }

        public Guid ProjGID { get; set; }
        public Guid FolderId { get; set; }
        public Guid DrngId { get; set; }
        public Guid IfcModelId { get; set; }
        public bool SelectAllFields { get; set; }
        public int[] OperationMode { get; set; }
        public bool SkipTreeEx { get; set; }
        public bool LoadEmpty { get; set; }
        /// <summary>
        /// For including additional drawing fields like DrngImagePrvw, pass comma-delimited field names in this field
        /// </summary>
        public string FieldsToLoad { get; set; }
    }

    public class IfcModelVersionsLoadParams
    {
        public Guid ModelId { get; set; }
        public Guid MsrmntId { get; set; }
    }

    public class MsrmntsLoadParams
    {
        public Guid RootMsrmntId { get; set; }
        public Guid MsrmntId { get; set; }
        public int MsrmntsGroupId { get; set; }
        /// <summary>
        /// WPId Guid to only load measurments for certain work package for
        /// </summary>
        public Guid WPId { get; set; }
        /// <summary>
        /// ParentId Guid to only load measurments for certain parent measurment for
        /// </summary>
        public Guid ParentId { get; set; }
        public int[] MsrmntType { get; set; }
        /// <summary>
        /// Set to load an empty result.
        /// </summary>
        public bool LoadEmpty { get; set; }
        /// <summary>
        /// For including additional measurement fields like MsrmntThumbnail, pass comma-delimited field names in this field
        /// </summary>
        public string FieldsToLoad { get; set; }
        /// <summary>
        /// ModelId Guid to only load measurments for certain model for
        /// </summary>
        public Guid ModelId { get; set; }
    }

    public class MsrmntParamsFormulaeLoadParams
    {
        public Guid MsrmntId { get; set; }
        /// <summary>
        /// ParentId Guid to only load params formulae for children of measurement
        /// </summary>
        public bool LoadChildren { get; set; }
    }
}
