/*
 * Builds the receiver that pulls sensitive-data classification results for one managed object, or
 * returns null when the settings rule it out. Create checks the classifier settings and prepares
 * the SQLite temp folder. It then builds either a REST or a ClApi classification service, adapts
 * it to IIxdevoService3 and hands it, the storage path and the receiver settings to a DcReceiver.
 * The concrete subclass only supplies the two paths, both taken from the current product info.
 * Per-instance flags make the temp-folder cleanup and the SQLite setup run on the first Create
 * that passes the settings check.
 */
using System.IO;
using System.Net;
using Common.Logging;
using Ellavan.Common.DcLib;
using Ellavan.Common.DcLib.Ixdevo;
using Ellavan.Common.DcLib.SQLiteWrappers;
using Ellavan.O365.Spa.Core;
using Ellavan.O365.Spa.Core.DataClassification;
using Ellavan.O365.Spa.Core.DataClassification.Configuration;
using Ellavan.O365.Spa.DcLib.Ixdevo;
using Ellavan.O365.Spa.DcLib.Ixdevo.ClApi;
using Ellavan.O365.Spa.DcLib.Storage;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using ClApiIxdevo = Ellavan.Common.DcLib.Ixdevo.ClApi;
using RestApiIxdevo = Ellavan.Common.DcLib.Ixdevo.RestApi;

namespace Ellavan.O365.Spa.DataClassification
{
    /// <summary>
    /// Passes the Common logger and the Classification logger to the base; the second one goes into
    /// every adapter handed to the classification services and the DcReceiver.
    /// </summary>
    public class DcReceiverFactory : DcReceiverFactoryBase
    {
        public DcReceiverFactory(string managedObject)
            : base(managedObject, LogManager.GetLogger(LoggerName.Common), LogManager.GetLogger(LoggerName.Classification))
        {
        }

        /// <summary>
        /// Evaluated on every read, so each access calls ProductInfo.Get() again; Create reads it
        /// twice, once for logging and once for the DcReceiver.
        /// </summary>
        protected override string ContainerSensitiveDataStoragePath =>
            ProductConfigurationHelper.GetContainerIxdevoStoragePath(ProductInfo.Get(), managedObject);

        protected override string SqliteTempPath => ProductConfigurationHelper.GetSQLiteTempPath(ProductInfo.Get());
    }

    public abstract class DcReceiverFactoryBase : IDcReceiverFactory
    {
        /// <summary>
        /// Non-empty name used both for the storage path and as the temp subfolder name, so managed
        /// objects with different names get separate SQLite temp folders.
        /// </summary>
        protected readonly string managedObject;
        private readonly ILog logger;
        private readonly ILog dcLibLogger;
        private bool isDcLibJournalFolderChecked;
        private bool firstCall = true;

        protected abstract string ContainerSensitiveDataStoragePath { get; }

        protected abstract string SqliteTempPath { get; }

        protected DcReceiverFactoryBase(string managedObject, ILog logger, ILog dcLibLogger)
        {
            this.managedObject =
                Throw.IfNullOrEmptyElseReturn(managedObject, $"{nameof(managedObject)} can't be null or empty");
            this.logger = logger;
            this.dcLibLogger = dcLibLogger;
        }

        public ISpDcReceiver Create(IDataClassificationConfiguration containerSettings)
        {
            Throw.IfNullElseReturn(containerSettings, $"{nameof(containerSettings)} can't be null");

            // Any one of these four conditions yields null instead of a receiver, so callers must
            // handle null; for example, Enabled true with an empty UserName still returns null.
            if (!containerSettings.ClassifierConfiguration.Enabled ||
                !containerSettings.ClassifierConfiguration.EnabledForSearch ||
                string.IsNullOrEmpty(containerSettings.ClassifierConfiguration.Host) ||
                string.IsNullOrEmpty(containerSettings.ClassifierConfiguration.UserName))
            {
                return null;
            }

            logger.Info(
                $"DataClassification.GetReceiver: ContainerSensitiveDataStoragePath: {ContainerSensitiveDataStoragePath}");
            // Runs before the service is chosen, so the temp folder is prepared even when the REST
            // branch later returns null.
            InitDcLibTempPath();

            var ixdevoService = containerSettings.ClassifierConfiguration.UseRestApi
                ? CreateRestIxdevoService(containerSettings)
                : CreateClApiIxdevoService();
            // A null service, such as from the REST branch with no server URL, makes Create return
            // null as well.
            return ixdevoService != null
                ? new DcReceiver(
                    ixdevoService,
                    ContainerSensitiveDataStoragePath,
                    containerSettings.DcReceiverConfiguration,
                    AdapterFactory.Create(dcLibLogger)
                )
                : null;
        }

        private IIxdevoService3<Document, ContainerStat> CreateRestIxdevoService(IDataClassificationConfiguration containerSettings)
        {
            if (string.IsNullOrEmpty(containerSettings.RestApiConfiguration.ServerUrl))
            {
                return null;
            }

            // The domain overload is used only when a domain is set; an empty Domain gives
            // credentials holding just the account and password.
            var networkCredentials = string.IsNullOrEmpty(containerSettings.RestApiConfiguration.Domain) ? 
                new NetworkCredential(containerSettings.RestApiConfiguration.Account,
                    containerSettings.RestApiConfiguration.Password)
                :
                new NetworkCredential(containerSettings.RestApiConfiguration.Account,
                    containerSettings.RestApiConfiguration.Password, containerSettings.RestApiConfiguration.Domain);

            // Convert2To3 adapts the IxdevoRestApiService2 to IIxdevoService3, so both branches
            // hand Create the same interface.
            return IxdevoSvcConverter<Document, ContainerStat>.Convert2To3(new IxdevoRestApiService2(
                new RestApiIxdevo.IxdevoConnection(new RestApiIxdevo.IxdevoConnectionSettings(containerSettings.RestApiConfiguration.ServerUrl,
                    networkCredentials)),
                AdapterFactory.Create(this.dcLibLogger)));
        }

        private IIxdevoService3<Document, ContainerStat> CreateClApiIxdevoService()
        {
            return IxdevoSvcConverter<Document, ContainerStat>.Convert2To3(new IxdevoClApiSpService2(
                new ClApiIxdevo.IxdevoConnection(new ClApiIxdevo.IxdevoConnectionSettings(SpoProductInfoConsts.SpoAuditSystemId)),
                AdapterFactory.Create(this.dcLibLogger)));
        }

        private void InitDcLibTempPath()
        {
            // Only the first Create that gets past the settings check does this setup; later calls
            // return here.
            if (!firstCall)
                return;

            // Example: SqliteTempPath "tmp" and managed object "objA" give "tmp" and "objA" joined
            // by the directory separator.
            var productTempPath = Path.Combine(SqliteTempPath, managedObject);

            if (!isDcLibJournalFolderChecked)
            {
                // Removes leftovers from earlier runs before the folder is recreated; a failed
                // delete is only logged as a warning, and setup goes on with whatever remains.
                ClearTempFolder(productTempPath);
                isDcLibJournalFolderChecked = true;
            }

            CreateTempDirIfNecessary(SqliteTempPath);
            CreateTempDirIfNecessary(productTempPath);
            // Runs only after both folders exist, so SQLite is given a directory that is already
            // there.
            SQLiteGlobals.SetTempDir(productTempPath);

            // If directory creation threw above, firstCall stays true and the next Create tries
            // the setup again, while the cleanup, already marked as done, is not repeated.
            firstCall = false;
        }

        private void CreateTempDirIfNecessary(string tempDirPath)
        {
            if (Directory.Exists(tempDirPath))
            {
                return;
            }

            Directory.CreateDirectory(tempDirPath);
        }

        private void ClearTempFolder(string productTempPath)
        {
            try
            {
                if (Directory.Exists(productTempPath))
                {
                    FileUtils.DeleteDirectory(productTempPath, true);
                }
            }
            catch (System.Exception ex)
            {
                logger.Warn($"Failed to cleanup dclib folder {productTempPath}", ex);
            }
        }
    }
}
