/*
 * Field codes for IFC measurements, where codes 1 to 12 carry an IfcMsrmnt prefix and codes 13 to
 * 17 an IMV prefix.
 */
namespace HostServices
{
    public enum MsrmntIfcFields
    {
        IfcMsrmntNone=0,
        IfcMsrmntProjId = 1,
        IfcMsrmntId = 2,
        IfcMsrmntDocId = 3,
        IfcMsrmntDescr = 4,
        IfcMsrmntFilterElmntsType = 5,
        IfcMsrmntFilterActiveStr = 6,
        IfcMsrmntFilterElmntsUnChecked = 7,
        IfcMsrmntOwnerId = 8,
        IfcMsrmntVisibleProps = 9,
        IfcMsrmntElmntsLayout = 10,
        IfcMsrmntExpression = 11,
        IfcMsrmntWbsId = 12,

        /// <summary>
        /// Numbering continues past 12 instead of restarting, so each code stays distinct.
        /// </summary>
        IMVProjId = 13,
        IMVMsrmntId = 14,
        IMVModelId = 15,
        IMVValue = 16,
        IMVFlag = 17
    }
}
