/*
 * ItemCollector runs one site's data collection in three modes: a full snapshot, an AIC snapshot
 * and a statistics-only pass. A snapshot run empties the temporary folders and takes one UTC
 * timestamp that names every path. It opens a consumer on the temporary raw and snapshot paths and
 * runs a site collector from the injected factory that feeds that consumer. It then builds risk
 * indexes over the result, moves the finished snapshot into the data store and empties the
 * temporary folders again. Cancellation is only logged, while any other exception is logged and
 * recorded on the shared collect status.
 */
using System;
using System.IO;
using Common.Logging;
using Ellavan.O365.Spa.Core;
using Ellavan.O365.Spa.Sit.Collect.Common;
using Ellavan.O365.Spa.Sit.Collect.Configuration;
using Ellavan.O365.Spa.Sit.Collect.Consumer;
using Ellavan.O365.Spa.Sit.Collect.Consumer.UsageStatistics;
using Ellavan.O365.Spa.Sit.Collect.Snapshot;
using Ellavan.O365.Spa.Sit.Snapshot;
using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks;
using Ellavan.O365.Spa.Sit.Snapshot.Reader;
using Ellavan.O365.Spa.Sit.Snapshot.Reader.Proxy;
using Ellavan.O365.Spa.Sit.Snapshot.Writer;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Sit.StatusStorage;

namespace Ellavan.O365.Spa.Sit.Collect.Manager
{
    /// <summary>
    /// Each instance is bound to one site, configuration, status, usage-statistics consumer and
    /// token, and every collector it creates gets these same values.
    /// </summary>
    internal class ItemCollector : ISitCollector
    {
        /// <summary>
        /// One factory builds every kind of collector; the Create* helpers cast its result to the
        /// interface each mode needs.
        /// </summary>
        private readonly IContextCreationPolicy<ISitCollector, HostItemKey, CollectConfiguration, ICollectConsumer, ICollectStatus, ICollectUsageStatisticsConsumer, ILog, CancellationToken> collectorFactory;
        private readonly IContextCreationPolicy<IRiskIndexer, ICreationPolicy<ISnapshotReader>, ICreationPolicy<ISnapshotWriter>> indexerFactory;
        private readonly IContextCreationPolicy<ICollectConsumer, string, string> consumerFactory;

        private readonly ICollectStatus status;
        private readonly ICollectUsageStatisticsConsumer usageStatisticsConsumer;

        private readonly IItemSnapshotPathProvider pathProvider;

        private readonly HostItemKey site;
        private readonly CancellationToken token;
        private readonly CollectConfiguration collectConfiguration;
        private readonly ILog collectLog;

        public ItemCollector(HostItemKey site, CollectConfiguration collectConfiguration, ICollectStatus status,
            ICollectUsageStatisticsConsumer usageStatisticsConsumer,
            IItemSnapshotPathProvider pathProvider, IContextCreationPolicy<ICollectConsumer, string, string> consumerFactory,
            IContextCreationPolicy<IRiskIndexer, ICreationPolicy<ISnapshotReader>, ICreationPolicy<ISnapshotWriter>> indexerFactory,
            IContextCreationPolicy<ISitCollector, HostItemKey, CollectConfiguration, ICollectConsumer, ICollectStatus, ICollectUsageStatisticsConsumer, ILog, CancellationToken> collectorFactory,
            ILog log,
            CancellationToken token)
        {
            // Every dependency except the log is checked at construction, so the collection
            // methods can use them without null checks.
            this.site = Throw.IfNullElseReturn(site, "Site");
            this.collectConfiguration = Throw.IfNullElseReturn(collectConfiguration, "Configuration");
            this.status = Throw.IfNullElseReturn(status, "Collect Status");
            this.usageStatisticsConsumer = Throw.IfNullElseReturn(usageStatisticsConsumer, "Usage Statistics Consumer");
            this.pathProvider = Throw.IfNullElseReturn(pathProvider, "Path Provider");
            this.consumerFactory = Throw.IfNullElseReturn(consumerFactory, "Consumer Factory");
            this.indexerFactory = Throw.IfNullElseReturn(indexerFactory, "Indexer Factory");
            this.collectorFactory = Throw.IfNullElseReturn(collectorFactory, "Collector Factory");

            this.collectLog = log;
            this.token = Throw.IfNullElseReturn(token, "Cancellation Token");
        }

        public void CollectSnapshot()
        {
            // dtSnapshot is set only after the first cleanup, and that single value is passed to
            // both PrepareSnapshot and MoveSnapshot. Both therefore derive the same temporary
            // path, and if the two times differed File.Move would look for a file that does not
            // exist.
            DateTime dtSnapshot = DateTime.MinValue;
            try
            {
                // Cleaning first removes anything an earlier cancelled or failed run left behind,
                // such as raw data that the failure path below does not delete.
                CleanStorages();
                dtSnapshot = DateTime.UtcNow;

                collectLog.Info("Start snapshot collection at " + dtSnapshot);

                string snapshotPath;
                string rawSnapshotPath;
                PrepareSnapshot(dtSnapshot, out snapshotPath, out rawSnapshotPath);

                collectLog.Info("The snapshot will be stored to " + pathProvider.TempSnapshotFolder + " at first, then moved to " + pathProvider.TempRawSnapshotFolder);

                CollectSnapshot(snapshotPath, rawSnapshotPath);
                // Indexing starts only after CollectSnapshot has returned, and its using block has
                // disposed the consumer. The indexer then opens the archive the collector wrote,
                // not one still held by the consumer.
                Index(snapshotPath, rawSnapshotPath);

                collectLog.Info("Move the snapshot to the data store");
                // Only the snapshot file is moved; the raw snapshot stays in its temporary folder
                // and the next CleanStorages deletes it.
                MoveSnapshot(dtSnapshot);

                // Delete all temporary files
                CleanStorages();
            }
            catch (OperationCanceledException)
            {
                // A cancelled run adds no status entry and deletes nothing; its temporary files
                // remain until the next run's opening cleanup.
                collectLog.Info(string.Format("The data collecting for the site {0} is cancelled", site));
                return;
            }
            catch (Exception ex)
            {
                collectLog.Error(ex);
                // The failure is recorded on the shared status with only the exception message,
                // and the full exception goes to the log.
                status.AddCollectFailed(ex.Message);
                // Only the temporary snapshot folder is emptied here; the raw folder is emptied at
                // the start of the next snapshot run.
                CleanTemp();
                return;
            }
        }

        public void CollectStatistics()
        {
            DateTime startDate = DateTime.MinValue;
            try
            {
                startDate = DateTime.UtcNow;
                collectLog.Info(string.Format("Start statistics collection at {0}", startDate));
                IStatisticsCollector currentCollector;
                // Both branches call the factory with a null consumer, because a statistics pass
                // writes no snapshot.
                if (ProductInfo.isForTeams)
                {
                    currentCollector = CreateSiteCollectorForTeams();
                }
                else
                {
                    currentCollector = CreateSiteCollector();
                }
                // The configuration's public properties are logged before collecting, so each
                // run's log shows the settings it used.
                collectLog.Info("Collect configuration:" + Environment.NewLine + ReflectionLogger.GetObjectPublicPropertiesDescription<CollectConfiguration>(collectConfiguration, typeof(CollectConfiguration)));
                // If the factory returns an object that does not implement IStatisticsCollector,
                // the as-cast yields null. The call here then throws, and the general catch
                // records it as a failed collection.
                currentCollector.CollectStatistics();
                collectLog.Info("Statistics collection completed");
            }
            catch (OperationCanceledException)
            {
                collectLog.Info(string.Format("The statistics collecting for the site {0} is cancelled", site));
                return;
            }
            catch (Exception ex)
            {
                collectLog.Error(ex);
                status.AddCollectFailed(ex.Message);
                return;
            }
        }

        public void CollectAicSnapshot()
        {
            DateTime dtSnapshot = DateTime.MinValue;
            try
            {
                // The AIC run follows the same clean, prepare, collect, index, move and clean
                // order as CollectSnapshot. Only the collector and its log differ.
                CleanStorages();
                dtSnapshot = DateTime.UtcNow;

                collectLog.Info("Start AIC Snapshot Collection at " + dtSnapshot);

                string snapshotPath;
                string rawSnapshotPath;
                PrepareSnapshot(dtSnapshot, out snapshotPath, out rawSnapshotPath);

                collectLog.Info("The snapshot will be stored to " + pathProvider.TempSnapshotFolder + " at first, then moved to " + pathProvider.TempRawSnapshotFolder);

                CollectAicSnapshot(snapshotPath, rawSnapshotPath);
                Index(snapshotPath, rawSnapshotPath);

                collectLog.Info("Move the aic snapshot to the data store");
                MoveSnapshot(dtSnapshot);

                // Delete all temporary files
                CleanStorages();
            }
            catch (OperationCanceledException)
            {
                collectLog.Info(string.Format("The data collecting for the site {0} is cancelled", site));
                return;
            }
            catch (Exception ex)
            {
                collectLog.Error(ex);
                status.AddCollectFailed(ex.Message);
                CleanTemp();
                return;
            }
        }

        /// <summary>
        /// Both paths come from taskTime, so the same time always gives the same paths. All three
        /// folders are created before any writer opens a file in them.
        /// </summary>
        private void PrepareSnapshot(DateTime taskTime, out string snapshotPath, out string rawSnapshotPath)
        {
            snapshotPath = pathProvider.GetTempSnapshotPath(taskTime);
            rawSnapshotPath = pathProvider.GetTempRawSnapshotPath(taskTime);
            CreateSnapshotFolders(new[] { pathProvider.DataFolder, pathProvider.TempRawSnapshotFolder, pathProvider.TempSnapshotFolder });
        }

        private void CollectSnapshot(string outSnapshotPath, string outRawSnapshotPath)
        {
            using (ICollectConsumer consumer = CreateRawSnapshotWriter(outRawSnapshotPath, outSnapshotPath))
            {
                // The Teams branch returns from inside the using block, but the consumer is still
                // disposed on that path.
                if (ProductInfo.isForTeams)
                {
                    // A null from the as-cast makes the next call throw, and CollectSnapshot's
                    // general catch handles it.
                    ITeamsSnapshotCollector siteCollector = CreateSiteCollectorForTeams(consumer);
                    collectLog.Info("Collect configuration:" + Environment.NewLine + ReflectionLogger.GetObjectPublicPropertiesDescription<CollectConfiguration>(collectConfiguration, typeof(CollectConfiguration)));
                    siteCollector.CollectTeamsSnapshot();
                    return;
                }

                ISnapshotCollector currentCollector = CreateSiteCollector(consumer);
                collectLog.Info("Collect configuration:" + Environment.NewLine + ReflectionLogger.GetObjectPublicPropertiesDescription<CollectConfiguration>(collectConfiguration, typeof(CollectConfiguration)));
                currentCollector.CollectSnapshot();
            }
        }

        private void CollectAicSnapshot(string outSnapshotPath, string outRawSnapshotPath)
        {
            using (ICollectConsumer consumer = CreateRawSnapshotWriter(outRawSnapshotPath, outSnapshotPath))
            {
                IAicSnapshotCollector currentCollector = CreateSiteAicCollector(consumer);
                collectLog.Info("Collect configuration:" + Environment.NewLine + ReflectionLogger.GetObjectPublicPropertiesDescription<CollectConfiguration>(collectConfiguration, typeof(CollectConfiguration)));
                currentCollector.CollectAicSnapshot();
            }
        }

        private void Index(string outSnapshotPath, string outRawSnapshotPath)
        {
            // The local copies are captured by the lambdas below, which build the reader and
            // writer only when the indexer asks for them.
            string snapshotPath = outSnapshotPath;
            string rawSnapshotPath = outRawSnapshotPath;

            collectLog.Info("Create indexes.");
            {
                // The reader proxy is given the snapshot path, the archive path resolver and the
                // reader factory.
                PathResolverArchive resolver = new PathResolverArchive();
                SnapshotReaderFactory readerFactory = new SnapshotReaderFactory();

                ICreationPolicy<ISnapshotReader> readerPolicy = CreationPolicyFactory.Create<ISnapshotReader>(() =>
                    new SnapshotReaderVersionProxy(snapshotPath, resolver, readerFactory));

                // The writer is built from both paths, the raw one first.
                ICreationPolicy<ISnapshotWriter> writerPolicy = CreationPolicyFactory.Create<ISnapshotWriter>(() =>
                    Factory.GetExistingArchiveWriter(rawSnapshotPath, snapshotPath));

                // The indexer is created and run at once; any exception it throws propagates to
                // the calling collection method.
                indexerFactory.Create(readerPolicy, writerPolicy).Index();
            }
            collectLog.Info("Indexes are created.");
        }

        private ISnapshotCollector CreateSiteCollector(ICollectConsumer consumer)
        {
            // The collector logs to the shared LogHelper.CollectLog, not to the log passed into
            // this class.
            var currentCollector = collectorFactory.Create(site, collectConfiguration, consumer, status, usageStatisticsConsumer, LogHelper.CollectLog, token);
            return currentCollector;
        }

        private ITeamsSnapshotCollector CreateSiteCollectorForTeams(ICollectConsumer consumer)
        {
            var currentCollector = collectorFactory.Create(site, collectConfiguration, consumer, status, usageStatisticsConsumer, LogHelper.CollectLog, token);
            return currentCollector as ITeamsSnapshotCollector;
        }

        private IStatisticsCollector CreateSiteCollector()
        {
            // The consumer is null because a statistics pass produces no snapshot output.
            var currentCollector = collectorFactory.Create(site, collectConfiguration, null, status, usageStatisticsConsumer, LogHelper.CollectLog, token);
            return currentCollector as IStatisticsCollector;
        }

        private IStatisticsCollector CreateSiteCollectorForTeams()
        {
            var currentCollector = collectorFactory.Create(site, collectConfiguration, null, status, usageStatisticsConsumer, LogHelper.CollectLog, token);
            return currentCollector as IStatisticsCollector;
        }

        private IAicSnapshotCollector CreateSiteAicCollector(ICollectConsumer consumer)
        {
            // AIC collectors write to their own AicCollectLog rather than the regular collection
            // log.
            var currentCollector = collectorFactory.Create(site, collectConfiguration, consumer, status, usageStatisticsConsumer, LogHelper.AicCollectLog, token);
            return currentCollector as IAicSnapshotCollector;
        }

        private ICollectConsumer CreateRawSnapshotWriter(string path, string snapshotPath)
        {
            // The raw path is passed first and the snapshot path second.
            return consumerFactory.Create(path, snapshotPath);
        }

        /// <summary>
        /// Both paths are recomputed from taskTime, so the run must pass the same timestamp it gave
        /// PrepareSnapshot. File.Move throws if the source is missing or the destination already
        /// exists, and the caller's catch turns either case into a recorded failure.
        /// </summary>
        private void MoveSnapshot(DateTime taskTime)
        {
            string src = pathProvider.GetTempSnapshotPath(taskTime);
            string dest = pathProvider.GetSnapshotPath(taskTime);
            File.Move(src, dest);
        }

        /// <summary>
        /// Both temporary folders are emptied; used before and after every successful snapshot run.
        /// </summary>
        private void CleanStorages()
        {
            // Delete all temporary files
            CleanStorage(pathProvider.TempRawSnapshotFolder);
            CleanStorage(pathProvider.TempSnapshotFolder);
        }

        /// <summary>
        /// Used on failure; this empties the temporary snapshot folder but leaves the raw folder
        /// untouched.
        /// </summary>
        private void CleanTemp()
        {
            CleanStorage(pathProvider.TempSnapshotFolder);
        }

        /// <summary>
        /// The base folder itself is kept and only its contents are deleted; a missing folder is
        /// simply skipped.
        /// </summary>
        private void CleanStorage(string basePath)
        {
            try
            {
                if (!Directory.Exists(basePath))
                {
                    return;
                }
                { // remove directories
                    // Subfolders are deleted first, and recursively, so the file pass only sees
                    // files directly in basePath.
                    string[] directories = Directory.GetDirectories(basePath);
                    for (int i = 0; i < directories.Length; ++i)
                    {
                        // delete with all content
                        Directory.Delete(directories[i], true);
                    }
                }
                { // remove files
                    string[] files = Directory.GetFiles(basePath);
                    for (int i = 0; i < files.Length; ++i)
                    {
                        File.Delete(files[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error is logged and swallowed, so a locked file never fails the collection.
                // It does, though, skip every deletion after it in this folder.
                collectLog.Error(ex);
            }
        }

        private void CreateSnapshotFolders(string[] paths)
        {
            foreach (var path in paths)
            {
                // Existing folders are left as they are. CreateDirectory also creates any missing
                // parent folders.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
        }

        public void CollectTeamsSnapshot()
        {

        }
    }
}
