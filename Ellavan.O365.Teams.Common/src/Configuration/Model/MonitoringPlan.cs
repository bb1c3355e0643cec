/*
 * Holds one monitoring plan as read from configuration: identity, enable flags, scope items, an
 * account, notification options, report settings and meta settings. Most setters are internal, so
 * readers in this assembly fill the values. ReportSettings and MetaSettings have public setters,
 * and ConfigurationManager assigns MetaSettings after the reader has built the plan.
 */
using System.Collections.Generic;

namespace Ellavan.O365.Teams.Common.Configuration.Model
{
    public class MonitoringPlan
    {
        private string _planId;
        private string _name;
        private string _description;
        private bool _enabled;
        private bool _collectEnabled;
        private bool _sitEnabled;
        /// <summary>
        /// Starts as an empty list, so a plan built without scope items has an empty collection
        /// rather than null, unless the internal setter replaces it.
        /// </summary>
        private ICollection<ScopeItem> _scopeItems = new List<ScopeItem>();
        private AccountInfo _ellavanAccount;
        private SummaryNotification _notification;
        /// <summary>
        /// Stays null until something sets it. ConfigurationManager calls ApplyDefaults on it, so
        /// any plan passed there needs it assigned first.
        /// </summary>
        private ReportingSettings _reportSettings;
        private MetaSettings _metaSettings;

        public string PlanId
        {
            get { return _planId; }
            internal set { _planId = value; }
        }

        public string Name
        {
            get { return _name; }
            internal set { _name = value; }
        }

        public string Description
        {
            get { return _description; }
            internal set { _description = value; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            internal set { _enabled = value; }
        }

        public bool CollectEnabled
        {
            get { return _collectEnabled; }
            internal set { _collectEnabled = value; }
        }

        public bool SITEnabled
        {
            get { return _sitEnabled; }
            internal set { _sitEnabled = value; }
        }

        public ICollection<ScopeItem> ScopeItems
        {
            get { return _scopeItems; }
            internal set { _scopeItems = value; }
        }

        public AccountInfo EllavanAccount
        {
            get { return _ellavanAccount; }
            internal set { _ellavanAccount = value; }
        }

        public SummaryNotification Notification
        {
            get { return _notification; }
            internal set { _notification = value; }
        }

        public ReportingSettings ReportSettings
        {
            get { return _reportSettings; }
            set { _reportSettings = value; }
        }

        public MetaSettings MetaSettings
        {
            get { return _metaSettings; }
            set { _metaSettings = value; }
        }
    }
}
