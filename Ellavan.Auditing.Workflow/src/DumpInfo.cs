/*
 * Holds a dump path together with the scope settings that dump belongs to; both properties read
 * and write their backing fields without checks.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.Auditing.Workflow
{
    public class DumpInfo
    {
        /// <summary>
        /// Backs DumpPath.
        /// </summary>
        private string _databaseDirectory;

        /// <summary>
        /// Dump path
        /// </summary>
        public string DumpPath
        {
            get { return _databaseDirectory; }
            set { _databaseDirectory = value; }
        }

        /// <summary>
        /// Scope settings for dump
        /// </summary>
        public ScopeCommonSettings ItemSettings
        {
            get
            {
                return _itemSettings;
            }
            set
            {
                _itemSettings = value;
            }
        }

        private ScopeCommonSettings _itemSettings;
    }
}
