/*
 * Holds a measurement class enum and shared constants: integer measurement type codes, primary
 * type codes, figure type tags, extended-property names and figure parameter names.
 */
namespace HostServices
{
    public enum MsrmntClassType
    {
        mctNone = 0,
        mct2d = 1,
        mctRebars = 2
    }
    public static class MsrmntConsts
    {
        #region MeasurementsTypes
        /// <summary>
        /// The MT_ codes 0 to 4 and 100 equal the MsrmntType enum values, so the same integer
        /// serves both.
        /// </summary>
        public const int MT_NonDrawing = 0;
        public const int MT_COUNT = 1;
        public const int MT_LENGTH = 2;
        public const int MT_AREA = 3;
        public const int MT_VOLUME = 4;
        public const int MT_StrctrlElmnt = 100;
        /// <summary>
        /// The primary type codes reuse the numbers 1 to 3 of COUNT, LENGTH and AREA.
        /// </summary>
        public const int MsrmntPrimaryType_COUNT = 1;
        public const int MsrmntPrimaryType_LENGTH = 2;
        public const int MsrmntPrimaryType_AREA = 3;
        public const string FigType_Len = "LEN";
        public const string FigType_Area = "AREA";
        public const string ParamFig = "ParamFig";
        public const string xpropFigCloned = "FigCloned";
        public const string xpropFigData = "FigData";
        public const string xpropFigMINo = "FigMINo";
        public const string xpropOriginalHandleId = "OriginalHandleId";
        // params of figures
        public const string FigHeight = "Height";
        public const string FigNodeExtraLen = "ExtraLen";
        public const string Slope = "Slope";
        public const string BaseOffset = "BaseOffset";
        public const string CommonLength = "Length";
        public const string CommonArea = "Area";
        public const string CommonVolume = "Volume";
        public const string CommonWidth = "Width";
        /// <summary>
        /// This key has the same string "Length" as CommonLength, so comparing key values cannot
        /// tell the two apart.
        /// </summary>
        public const string PolylineSegmentsLengths = "Length";

        public const string GetValueFlag = "?";
        #endregion

    }


}
