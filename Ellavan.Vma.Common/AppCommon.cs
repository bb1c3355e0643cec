// Part of Ellavan.Vma.Common, missing from the tree and written from its callers (176, 177): what
// every VMA program shares - cancellation, health records and the licence check.
using System;
using System.Diagnostics;
using System.Threading;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.Common.Logging;

namespace Ellavan.Vma.Common
{
    public static class AppCommon
    {
        public const string LicenseString = " (license)";

        /// <summary>
        /// A token that is cancelled when the checker sees a stop request: Ctrl+C or SIGINT on the
        /// console when watchConsole is set. The checker stops watching on Stop.
        /// </summary>
        public static CancellationToken WatchCancellation(bool watchConsole, out CancelChecker cancelChecker)
        {
            cancelChecker = new CancelChecker(watchConsole);
            return cancelChecker.Token;
        }

        /// <summary>
        /// The health records of a managed object (or, with no name, the common ones); records of a
        /// collector run (isCollector) are kept apart from those of the host.
        /// </summary>
        public static IHealthDataProvider GetHealthDataProvider(bool isCollector, string managedObjectName = null, string scopeItemName = null)
        {
            return new HealthDataProvider(isCollector, managedObjectName, scopeItemName);
        }

        /// <summary>
        /// True only when the store holds a valid licence for VMA auditing (028's verifier); any
        /// failure to read it counts as no licence.
        /// </summary>
        public static bool CheckLicense()
        {
            try
            {
                return new LicenseVerifier().CheckLicense(CollectorConfigStorePaths.CollectorId);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Unable to check the license" + LicenseString + ": " + ex);
                return false;
            }
        }
    }

    /// <summary>Watches for a stop request until Stop is called.</summary>
    public sealed class CancelChecker
    {
        private readonly CancellationTokenSource _source = new CancellationTokenSource();
        private readonly bool _watchConsole;

        public CancelChecker(bool watchConsole)
        {
            _watchConsole = watchConsole;
            if (_watchConsole)
                Console.CancelKeyPress += OnCancelKeyPress;
        }

        public CancellationToken Token => _source.Token;

        private void OnCancelKeyPress(object sender, ConsoleCancelEventArgs e)
        {
            Trace.TraceInformation("Stop requested");
            e.Cancel = true;
            _source.Cancel();
        }

        public void Stop()
        {
            if (_watchConsole)
                Console.CancelKeyPress -= OnCancelKeyPress;
        }
    }

    public sealed class ProductInfo
    {
        private static readonly ProductInfo Instance = new ProductInfo();

        public static ProductInfo Get() => Instance;

        /// <summary>The folder name of the VMA data under the logs and short-term data paths.</summary>
        public string ProductName => "VMA";
    }
}
