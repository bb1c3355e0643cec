/*
 * Builds a one-line summary of a risk calculation holder and writes it to the trace log; a
 * disabled holder gets a fixed marker in place of its count.
 */
using System.Diagnostics;

internal sealed class AppDomainTracer
{
    public static void TraceDomain(IRiskCalculationHolder localAdapterSettings)
    {
        Trace.TraceInformation(DescribeDomain(localAdapterSettings));
    }

    public static string DescribeDomain(IRiskCalculationHolder localAdapterSettings)
    {
        if (localAdapterSettings.IsEnabled())
            return localAdapterSettings.RiskCalculation().FriendlyName + @"; transactions count=" + localAdapterSettings.TransactionBatchSize();

        return localAdapterSettings.RiskCalculation().FriendlyName + @"; no loadTransactionBatchSize";
    }
}
