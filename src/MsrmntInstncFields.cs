/*
 * Field codes 0 to 25 for a measurement instance, where codes 1 to 10 match MsrmntFields in name
 * and order, followed by instance id, sign and expression fields.
 */
namespace HostServices
{
    public enum MsrmntInstncFields
    {
        MINone = 0,
        MIValue = 1,
        MIValueL = 2,
        MIValueR = 3,
        MICount = 4,
        MILength = 5,
        MILengthL = 6,
        MILengthR = 7,
        MIArea = 8,
        MIAreaL = 9,
        MIAreaR = 10,
        MIDescr = 11,
        MIJobType = 12,
        MIData = 13,
        MIParams = 14,
        MIId = 15,   // keeps the instance Id
        MIExpr=16,
        MISign=17, // negative measurements
        /// <summary>
        /// Codes 18 to 25 give expressions in the same order as codes 2, 3 and 5 to 10.
        /// </summary>
        MILExpr = 18,
        MIRExpr = 19,
        MILengthExpr= 20,
        MILengthLExpr = 21,
        MILengthRExpr = 22,
        MIAreaExpr =23,
        MIAreaLExpr= 24,
        MIAreaRExpr =25,
    }

}
