/*
 * Detects new SIT session data by comparing the status read from the configuration provider with a
 * cached copy kept under the product program data path. TryReadSitStatus must succeed before
 * HasNewSitData or UpdateCache is called, because those two use the fields it fills. HasNewSitData
 * reports whether the last status is Completed and holds a session absent from the cache.
 * UpdateCache writes the last sessions into the cached configuration, so the same sessions no
 * longer count as new after the next read.
 */
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification.Common;
using Ellavan.DataClassification.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.DataClassification.Core
{
    internal class SitStatusReader : ISitStatusReader
    {
        private SitSessionStatusConfiguration cachedSitStatus;
        private SitSessionStatusConfiguration lastSitStatus;
        private readonly ILogWriter logWriter;
        private IDdcConfigurationProvider<SitSessionStatusConfiguration> configurationProvider;
        private IDataClassificationSettingsReader<SitSessionStatusConfiguration> sitStatusReader;
        private IDataClassificationSettingsWriter<SitSessionStatusConfiguration> sitStatusWriter;
        private SitDataSessionEqualityComparer sitSessionStatusComparer;

        public SitStatusReader(IDdcConfigurationProvider<SitSessionStatusConfiguration> sitStatusConfigurationProvider,
            IDataClassificationSettingsReader<SitSessionStatusConfiguration> sitStatusReader,
            IDataClassificationSettingsWriter<SitSessionStatusConfiguration> sitStatusWriter, ILogWriter logWriter)
        {
            this.ConfigurationProvider_(sitStatusConfigurationProvider);
            this.SettingsReader_(sitStatusReader);
            this.SettingsWriter_(sitStatusWriter);
            this.SitSessionStatusComparer_(new SitDataSessionEqualityComparer());
            this.logWriter = logWriter;
        }

        private SitSessionStatusConfiguration CachedSitStatus => this.cachedSitStatus;

        private void CachedSitStatus_(SitSessionStatusConfiguration x)
        {
            this.cachedSitStatus = x;
        }

        private SitSessionStatusConfiguration LastSitStatus => this.lastSitStatus;

        private void LastSitStatus_(SitSessionStatusConfiguration x)
        {
            this.lastSitStatus = x;
        }

        private ILogWriter LogWriter => this.logWriter;

        public bool TryReadSitStatus()
        {
            this.LogWriter.TraceVerbose("Read last sit status from product program data.");

            // On failure both status fields keep whatever an earlier successful read stored, or
            // stay null if there was none.
            if (!this.ConfigurationProvider.TryRead(out var lastSitStatus))
            {
                return false;
            }
            
            this.LastSitStatus_(lastSitStatus);
            // The cached copy is read only after the provider read succeeds, so both fields always
            // come from the same call.
            this.CachedSitStatus_(this.SettingsReader.Read(ProductDataPathAccessor.ProductProgramDataPath));

            return true;
        }

        public void UpdateCache()
        {
            this.LogWriter.TraceVerbose("Update sit status in local file.");
            this.WriteSitStatusConfiguration(this.CachedSitStatus, this.LastSitStatus);
        }

        public bool HasNewSitData()
        {
            // The set comparison runs only when the last status is Completed.
            return this.TestIfWorkFinished(this.LastSitStatus.Status) &&
                   this.TestIfExistSitDataInCache(this.LastSitStatus.SitSessions, this.CachedSitStatus.SitSessions);
        }

        private void WriteSitStatusConfiguration(SitSessionStatusConfiguration cachedSitStatis, SitSessionStatusConfiguration lastSitStatus)
        {
            // Only SitSessions is replaced; the other values of the cached configuration are
            // written back as they were read.
            cachedSitStatis.SitSessions = lastSitStatus.SitSessions;
            this.SettingsWriter.Write(ProductDataPathAccessor.ProductProgramDataPath, cachedSitStatis);
        }

        private bool TestIfWorkFinished(SitState x)
        {
            return x == SitState.Completed;
        }

        private bool TestIfExistSitDataInCache(IEnumerable<SitSessionStatus> lastSit, IEnumerable<SitSessionStatus> cacheSit)
        {
            // For example, last {A@t1, B@t2} and cache {A@t1, B@t0} leave {B@t2}, so the result is
            // true. Duplicates in the last sessions collapse here, and ExceptWith matches on
            // Identity and Time through the comparer.
            var newSessions = new HashSet<SitSessionStatus>(lastSit, this.SitSessionStatusComparer);
            newSessions.ExceptWith(cacheSit);
            return newSessions.Any();
        }

        private IDdcConfigurationProvider<SitSessionStatusConfiguration> ConfigurationProvider => this.configurationProvider;

        private void ConfigurationProvider_(IDdcConfigurationProvider<SitSessionStatusConfiguration> x)
        {
            this.configurationProvider = x;
        }

        private IDataClassificationSettingsReader<SitSessionStatusConfiguration> SettingsReader => this.sitStatusReader;

        private void SettingsReader_(IDataClassificationSettingsReader<SitSessionStatusConfiguration> x)
        {
            this.sitStatusReader = x;
        }

        private IDataClassificationSettingsWriter<SitSessionStatusConfiguration> SettingsWriter => this.sitStatusWriter;

        private void SettingsWriter_(IDataClassificationSettingsWriter<SitSessionStatusConfiguration> x)
        {
            this.sitStatusWriter = x;
        }

        private SitDataSessionEqualityComparer SitSessionStatusComparer => this.sitSessionStatusComparer;

        private void SitSessionStatusComparer_(SitDataSessionEqualityComparer x)
        {
            this.sitSessionStatusComparer = x;
        }
    }
}
