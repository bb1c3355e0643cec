/*
 * Runs a fixed refresh sequence and records the outcome of each step in a boolean property. The
 * configuration step runs first, and the holder, local storage and remote storage steps run only
 * if it succeeded. The holder step depends on the configuration step because it reads the
 * containers configuration that step has just refreshed. A failed configuration step is only
 * logged, while the other three steps also report success or failure to the status registrator.
 * Each step catches its own exceptions, so a failure in one later step does not stop the steps
 * after it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Log;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Task.Status;
using Ellavan.Spa.Core.Configurations.Interfaces;
using Ellavan.Spa.Services.Interfaces;
using CommonConfiguration = Ellavan.Spa.Common.Sit.Config.CommonConfiguration;

namespace Ellavan.Spa.Sit.Host.Refresh
{
    /// <summary>
    /// Create one instance per run, because the flags are only ever set and never reset.
    /// </summary>
    internal class Refresher
    {
        #region Class variables
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();
        private readonly IProvider<Parameters> _parametersProvider;
        private readonly IStatusRegistrator _statusRegistrator;
        private readonly CancellationToken _cancellationToken;
        #endregion

        #region Class properties
        /// <summary>
        /// All four flags start false, so if the configuration step fails, the other three stay
        /// false even though those steps never ran.
        /// </summary>
        public bool ConfigurationRefreshed { get; private set; }
        public bool ConfigurationHolderRefreshed { get; private set; }
        public bool LocalCatalogRefreshed { get; private set; }
        public bool RemoteCatalogRefreshed { get; private set; }
        #endregion

        #region Constructors
        public Refresher(IProvider<Parameters> parametersProvider, IStatusRegistrator statusRegistrator, CancellationToken cancellationToken)
        {
            _parametersProvider = Throw.IfNullElseReturn(parametersProvider, nameof(parametersProvider));
            _statusRegistrator = Throw.IfNullElseReturn(statusRegistrator, nameof(statusRegistrator));
            _cancellationToken = cancellationToken;
        }
        #endregion

        #region Public methods
        [SuppressMessage("Microsoft.Usage", "CA1806")]
        public void Refresh()
        {
            // Order matters here: the holder is loaded from the containers configuration, so
            // configuration must be refreshed before anything else.
            RefreshConfiguration();

            // If configuration did not refresh, nothing else runs. The caller can see this because
            // the other flags are still false.
            if (ConfigurationRefreshed)
            {
                RefreshHolder();
                RefreshLocalStorage();
                RefreshRemoteStorage();
            }
        }
        #endregion

        #region Private methods
        private void RefreshConfiguration()
        {
            // This check sits outside the try block, so a cancellation escapes Refresh instead of
            // being logged as a configuration error.
            _cancellationToken.ThrowIfCancellationRequested();

            try
            {
                   // Common configuration is refreshed before containers configuration. If the
                   // first call throws, the second is skipped and the whole step counts as failed.
                   _parametersProvider.Get().CommonConfigurationProvider.Refresh();
                   _parametersProvider.Get().ContainersConfigurationProvider.Refresh();

                ConfigurationRefreshed = true;
            }
            catch (Exception e)
            {
                // Unlike the other steps, this one only writes to the log and registers nothing
                // with the status registrator.
                Log.Error(string.Format("Task Refresh Configuration was completed with error(s):{0}{1}", Environment.NewLine, e));

                ConfigurationRefreshed = false;
            }
        }

        private void RefreshHolder()
        {
            try
            {
                // This copies the containers configuration that was just refreshed into the writer
                // configuration factory.
                _parametersProvider.Get().DataSetWriterConfigurationFactory.Set(_parametersProvider.Get().ContainersConfigurationProvider.Get());

                // The flag is set before the success is registered. If AddCommonSucceeded throws,
                // the catch block turns the flag back to false and registers a failure.
                ConfigurationHolderRefreshed = true;

                _statusRegistrator.AddCommonSucceeded(TaskContext.RefreshHolder);
            }
            catch (Exception e)
            {
                // The holder step has no cancellation check, so once configuration succeeds it
                // always runs.
                ConfigurationHolderRefreshed = false;

                _statusRegistrator.AddCommonFailed(TaskContext.RefreshHolder, e);
            }
        }

        private void RefreshLocalStorage()
        {
            // As in the configuration step, cancellation is checked outside the try block and ends
            // the whole run.
            _cancellationToken.ThrowIfCancellationRequested();

            try
            {
                _parametersProvider.Get().LocalSessionsProvider.Refresh();

                LocalCatalogRefreshed = true;

                _statusRegistrator.AddCommonSucceeded(TaskContext.RefreshLocalStorage);
            }
            catch (Exception e)
            {
                _statusRegistrator.AddCommonFailed(TaskContext.RefreshLocalStorage, e);

                LocalCatalogRefreshed = false;
            }
        }

        /// <summary>
        /// This step runs even if the local storage refresh failed, because the two steps do not
        /// depend on each other.
        /// </summary>
        private void RefreshRemoteStorage()
        {
            _cancellationToken.ThrowIfCancellationRequested();

            try
            {
                _parametersProvider.Get().RemoteSessionsProvider.Refresh();

                RemoteCatalogRefreshed = true;

                _statusRegistrator.AddCommonSucceeded(TaskContext.RefreshRemoteStorage);
            }
            catch (Exception e)
            {
                _statusRegistrator.AddCommonFailed(TaskContext.RefreshRemoteStorage, e);

                RemoteCatalogRefreshed = false;
            }
        }
        #endregion
    }
}
