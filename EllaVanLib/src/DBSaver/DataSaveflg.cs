// Part of EllaVanLib, missing from the tree and written from its callers (156 ReportUserControl casts the
// provider licence's DB_productCode to it): the kind of data a product saves to the reporting database.
// The same numbers stand in 011 as Ellavan.ADA.Common.DBReporting.DataSaveflg, an assembly the
// change-reporter plug-ins do not load.
namespace EllaVanLib.DBSaver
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
