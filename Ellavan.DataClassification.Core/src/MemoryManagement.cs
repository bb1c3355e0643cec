/*
 * Forces a full garbage collection when the current process's handle count or working set goes
 * above thresholds read from the trace-diagnostic memory-retention configuration. Reclaim is the
 * only public entry: it checks both thresholds and, if either is exceeded, calls Clean, which logs
 * two messages and runs GC.Collect.
 */
using System.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification.Configuration;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DataClassification.Core
{
    internal class MemoryManagement : IMemoryManagement
    {
        #region Construction

        public MemoryManagement(DataDiscoveryConfiguration configuration, ILogWriter logWriter)
        {
            SetConfiguration(configuration);
            LogWriter = logWriter;
        }

        #endregion

        #region Properties

        private ILogWriter LogWriter { get; }

        private DataDiscoveryConfiguration Configuration { get; set; }

        private void SetConfiguration(DataDiscoveryConfiguration x)
        {
            Configuration = x;
        }

        /// <summary>
        /// Both thresholds are read through the configuration chain on every access rather than
        /// cached at construction.
        /// </summary>
        private int HandleCountSetting
        {
            get { return Configuration.CoreConfiguration.TraceDiagnostic.MemoryRetention.HandleCount; }
        }

        private long WorkingSetSetting
        {
            get { return Configuration.CoreConfiguration.TraceDiagnostic.MemoryRetention.WorkingSet; }
        }
        #endregion

        #region Methods

        public void Reclaim()
        {
            if (!IsRequiredMemoryClean())
            {
                return;
            }

            Clean();
        }

        private void Clean()
        {
            LogWriter.TraceInformation("Start garbage collector memory cleanup.");
            LogWriter.TraceInformation("After memory cleanup, processing will be longer.");
            System.GC.Collect();
        }

        private bool IsRequiredMemoryClean()
        {
            var currentProcess = Process.GetCurrentProcess();

            // Only a value strictly greater than either limit triggers cleanup: with HandleCount
            // 5000, a process at 5000 handles passes and one at 5001 collects. WorkingSet64 is in
            // bytes, so WorkingSet must be given in bytes too.
            return HandleCountSetting < currentProcess.HandleCount || WorkingSetSetting < currentProcess.WorkingSet64;
        }
        #endregion
    }
}
