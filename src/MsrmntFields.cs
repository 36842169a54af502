/*
 * Enumerates measurement field codes 0 to 27: value, count, length and area fields with L and R
 * variants, then descriptive and drawing attributes, then calculated expression fields.
 */
namespace HostServices
{
    public enum MsrmntFields
    {
        MSRMNTNone = 0,
        MSRMNTValue = 1,
        MSRMNTValueL = 2,
        MSRMNTValueR = 3,
        MSRMNTCount = 4,
        MSRMNTLength = 5,
        MSRMNTLengthL = 6,
        MSRMNTLengthR = 7,
        MSRMNTArea = 8,
        MSRMNTAreaL = 9,
        MSRMNTAreaR = 10,
        MSRMNTGID = 11,
        MSRMNTDescr = 12,
        MSRMNTExpr = 13,
        MSRMNTDrngUnit = 14,
        MSRMNTLineWidth = 15,
        MSRMNTLinePosition = 16,
        MSRMNTLineColorTransparency = 17,
        MSRMNTType = 18,
        MSRMNTDRNGGID = 19,
        /// <summary>
        /// Codes 20 to 27 pair with the L and R value fields and the length and area fields, but no
        /// code pairs with the plain value or with count.
        /// </summary>
        MSRMNTLExprClc = 20,
        MSRMNTRExprClc = 21,
        MSRMNTLengthExprClc = 22,
        MSRMNTLengthLExprClc = 23,
        MSRMNTLengthRExprClc = 24,
        MSRMNTAreaExprClc = 25,
        MSRMNTAreaLExprClc = 26,
        MSRMNTAreaRExprClc = 27,
    }

}
