namespace Ellavan.O365.Spa.Core
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;

    using Ellavan.Spa.Common.Core;

    [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "Designed")]
    public class ProductInfo : IProductInfo
    {
        /// <summary>
        /// Seeds the static defaults once per AppDomain, before any Get call reads them; code that
        /// changes auditSystemId, isForTeams or subProductCode must do so before Get to affect the
        /// instances it returns.
        /// </summary>
        static ProductInfo()
        {
            auditSystemId = SpoProductInfoConsts.SpoAuditSystemId;
            subProductCode = 90;
        }
        /// <summary>
        /// Public mutable statics are process-wide: every ProductInfo built after a change picks up
        /// the new value, and earlier instances keep the value they copied.
        /// </summary>
        public static Guid auditSystemId;
        /// <summary>
        /// Never set in the shown code, so it stays false unless assigned elsewhere before Get.
        /// </summary>
        public static bool isForTeams;
        public static int subProductCode;

        private bool _isTeams;
        /// <summary>
        /// Defines that application is specialized for teams
        /// </summary>
        public bool IsTeams
        {
            get => _isTeams;
        }
        private void _setIsTeams(bool value) => _isTeams = value;

        private string _productName;
        /// <summary>
        /// Get specifying product name.
        /// </summary>
        public string ProductName
        {
            get => _productName;
        }
        private void _setProductName(string value) => _productName = value;

        private string _subProductName;
        /// <summary>
        /// Get specifying sub-product name.
        /// </summary>
        public string SubProductName
        {
            get => _subProductName;
        }
        private void _setSubProductName(string value) => _subProductName = value;

        private int _subProductCode;
        /// <summary>
        /// Get unique identifier of sub-product.
        /// </summary>
        public int SubProductCode
        {
            get => _subProductCode;
        }
        private void _setSubProductCode(int value) => _subProductCode = value;

        private string _shortSubProductName;
        /// <summary>
        /// Get specifying short sub-product name.
        /// </summary>
        public string ShortSubProductName
        {
            get => _shortSubProductName;
        }
        private void _setShortSubProductName(string value) => _shortSubProductName = value;

        private Guid _auditSystemId;
        /// <summary>
        /// Get specifying unique identifier of audit system for given application.
        /// </summary>
        public Guid AuditSystemId
        {
            get => _auditSystemId;
        }
        private void _setAuditSystemId(Guid value) => _auditSystemId = value;

        private string _auditSystemName;
        /// <summary>
        /// Gets specifying name of audit system for given application.
        /// </summary>
        public string AuditSystemName
        {
            get => _auditSystemName;
        }
        private void _setAuditSystemName(string value) => _auditSystemName = value;

        private string _auditSystemNameShortering;
        /// <summary>
        /// Gets specifying short name of audit system for given application.
        /// </summary>
        public string AuditSystemNameShortering
        {
            get => _auditSystemNameShortering;
        }
        private void _setAuditSystemNameShortering(string value) => _auditSystemNameShortering = value;

        private string _auditServiceName;
        /// <summary>
        /// Gets specifying name of database service for given application.
        /// </summary>
        public string AuditServiceName
        {
            get => _auditServiceName;
        }
        private void _setAuditServiceName(string value) => _auditServiceName = value;

        private string _appName;
        /// <summary>
        /// Gets specifying name of the application.
        /// </summary>
        public string AppName
        {
            get => _appName;
        }
        private void _setAppName(string value) => _appName = value;

        private string _folderName;
        /// <summary>
        /// Gets specifying name of directory with the application files.
        /// </summary>
        public string FolderName
        {
            get => _folderName;
        }
        private void _setFolderName(string value) => _folderName = value;

        private Version _version;
        /// <summary>
        /// Get specifying assembly version of the executing application.
        /// </summary>
        public Version Version
        {
            // Hands out a clone so callers cannot alter the cached version; this throws
            // NullReferenceException on an instance not built through Initialize, where _version
            // is null.
            get => _version.Clone() as Version;
        }

        private EventLogInfo _auditSystemEventLog;
        /// <summary>
        /// Get specifying event log of the audit system.
        /// </summary>
        public EventLogInfo AuditSystemEventLog
        {
            get => _auditSystemEventLog;
        }
        private void _setAuditSystemEventLog(EventLogInfo value) => _auditSystemEventLog = value;

        private string _collectorId;
        /// <summary>
        /// Get specifying id of collector for appropriate application.
        /// </summary>
        public string CollectorId
        {
            get => _collectorId;
        }
        private void _setCollectorId(string value) => _collectorId = value;


        /// <summary>
        /// Create a instance of <class ref="ProductInfo"/>
        /// </summary>
        /// <returns> New instance of <class ref="ProductInfo"/>.</returns>
        public static ProductInfo Get()
        {
            // Every call builds a fresh instance and re-reads the resource strings and statics;
            // nothing is cached here.
            return Initialize();
        }

        /// <summary>
        /// Copies the current static values into a new instance, so later changes to the statics
        /// never reach an instance already returned.
        /// </summary>
        private static ProductInfo Initialize()
        {
            var result = new ProductInfo();
            result._setIsTeams(isForTeams);
            result._setProductName(ResourceStrings.GetString(977374605));
            result._setSubProductName(ResourceStrings.GetString(977381827));
            result._setSubProductCode(subProductCode);
            result._setShortSubProductName(ResourceStrings.GetString(977374631));
            result._setAuditSystemId(auditSystemId);
            result._setAuditSystemName(ResourceStrings.GetString(977374640));
            result._setAuditSystemNameShortering(ResourceStrings.GetString(977374664));
            result._setAuditServiceName(ResourceStrings.GetString(977374678));
            var version = GetVersion();
            result._version = version;
            result._setAppName(ResourceStrings.GetString(977374712));
            result._setFolderName(ResourceStrings.GetString(977374735));
            // The event log reuses the product-name and audit-service-name strings, so it changes
            // whenever either of them does.
            result._setAuditSystemEventLog(new EventLogInfo(ResourceStrings.GetString(977374605), ResourceStrings.GetString(977374678)));
            // Taken from the collector node's Name rather than from a resource string.
            result._setCollectorId(Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaOnlineCollectorNode.Name);
            return result;
        }

        private static Version GetVersion()
        {
            // Reads the version of the assembly that holds this code, not that of the host
            // process.
            return Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
