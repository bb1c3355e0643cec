namespace Ellavan.ADA.Common
{
    /// <summary>
    /// Values are not in declaration order: espIUT is 50 and espSQLCR is 60.
    /// </summary>
    public enum eSessionProvider
    {
        undefined = 0,
        espADCR = 10,
        // The provider whose folders DirSyncDcListContainer uses when none is named: the AD change reporter.
        eProvDefault = espADCR,
        espGPCR = 20,
        espECR = 30,
        espFSCR = 40,
        espSQLCR = 60,
        espIUT = 50,
        espEventManager = 70,
        espPen = 80,
        espVMI3 = 90,
        espSCM = 100,
        espSPCR = 110,
        espUB = 120,
        // The names the workflows (006, 015, 017, 026) use for the change reporter providers.
        ActiveDirectory = espADCR,
        ADChangeReporter = espADCR,
        GroupPolicy = espGPCR,
        Exchange = espECR,
        MicrosoftExchange = espECR
    }
}
