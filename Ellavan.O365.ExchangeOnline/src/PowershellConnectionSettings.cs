/*
 * Holds four integer timing and retry values for PowerShell connections; a newly constructed
 * instance has all four at zero.
 */
using Ellavan.Auditing.Services;

namespace Ellavan.O365.ExchangeOnline
{
    public class PowershellConnectionSettings
    {
        public int ThrottlingTimeoutMs { get; set; }

        public int ConnectionRetryCount { get; set; }

        public int ConnectionRetryTimeoutMs { get; set; }

        public int DecreaseCoeffTimeoutMs { get; set; }
    }
}
