/*
 * Codes with fixed explicit numbers, gaps between some, and None as -1, so a member's number
 * cannot be inferred from its position.
 */
namespace Ellavan.ADA.Common.DBReporting
{
    public enum DataSaveflg
    {
        None = -1,
        AD = 1,
        CRVM = 2,
        GP = 3,
        FS = 4,
        SQLCR = 5,
        ECR = 7,
        SCCR = 8,
        PAM = 9,
        NLR = 11,
        UB = 12,
        SPCR = 13,
        SSGM = 14,
        EMA = 15,
        NCM = 16
    }
}
