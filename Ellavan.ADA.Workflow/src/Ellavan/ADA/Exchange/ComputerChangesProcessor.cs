/*
 * Serializable settings for Exchange data collection, tied to a fixed settings file name through
 * the generic settings manager that the helper derives from. Each of the three properties creates
 * its object on first read.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Settings;
using EventFileEngine = Ellavan.ADA.Common.EventFileEngine;

namespace Ellavan.ADA.Exchange
{
    [Serializable]
    public class ExchangeDataCollectionSettings
    {
        private ActiveDirectorySnapshotSettings snapshotSettings;
        /// <summary>
        /// A null backing field is replaced by a new instance, and that instance is kept, so
        /// repeated reads return the same object and callers never see null.
        /// </summary>
        public ActiveDirectorySnapshotSettings SnapshotSettings => snapshotSettings ?? ( snapshotSettings = new ActiveDirectorySnapshotSettings() );
        private AdminAuditLogCollectionSettings adminAuditLogSettings;
        public AdminAuditLogCollectionSettings AdminAuditLogSettings => adminAuditLogSettings ?? ( adminAuditLogSettings = new AdminAuditLogCollectionSettings() );
        private List<EventFileEngine.EllaVanFileByServer> lastSavedAdevtFiles;
        public List<EventFileEngine.EllaVanFileByServer> LastSavedAdevtFiles => lastSavedAdevtFiles ?? ( lastSavedAdevtFiles = new List<EventFileEngine.EllaVanFileByServer>() );
    }

    public class ExchangeDataCollectionSettingsHelper : DataCollectionSettingsManager<ExchangeDataCollectionSettings>
    {
        public static readonly string ExchangeSettingsFileName = "Ellavan.ADA.ActiveDirectory.Exchange.Settings";

        public ExchangeDataCollectionSettingsHelper() : base(ExchangeSettingsFileName) { }
    }
}
