/*
 * Names the managed-objects branch: each item's name, type, audit flag, summary notification,
 * email list, account info and reporting settings. It reuses Root.ManagedObjects for the container
 * and AICDatabase names. It also defines the instance-based key holders Workstation,
 * CommonAccountInfo and CommonAppAccountInfo, plus the derived AccountInfo and AppAccountInfo.
 * Their readonly fields give attribute names and are read through one shared instance from
 * GetDefault.
 */
namespace Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes
{
    public static class ManagedObjects
    {
        /// <summary>
        /// Both values are read from Root.ManagedObjects, so the two classes always yield identical
        /// strings. Reading them here starts Root.ManagedObjects' static initialization first.
        /// </summary>
        public static readonly string Name = Root.ManagedObjects.Name;
        public static readonly string AICDatabase = Root.ManagedObjects.AICDatabase;

        public static class Item
        {
            public static readonly string Name = "Name";
            public static readonly string NodeType = "ManagedObject";
            /// <summary>
            /// The item's audit switch is stored under "EnableAudit", while most other flags in
            /// these trees use "Enabled".
            /// </summary>
            public static readonly string Enabled = "EnableAudit";
            /// <summary>
            /// Same shared instance that CommonAccountInfo.GetDefault() returns. It differs from
            /// the AccountInfo instance used under AuditedSystems and CacheItem.
            /// </summary>
            public static readonly CommonAccountInfo AccountInfo = InstanceSettingsTemplate<CommonAccountInfo>.GetDefault();

            public static class SummaryNotification
            {
                public static readonly string Name = "SummaryNotification";
                public static readonly string CompressAttachments = "CompressAttachments";
                public static readonly string DeliveryTime = "DeliveryTime";
                public static readonly string PeriodInHours = "PeriodInHours";
                public static readonly string AttachDetailsAsCsv = "AttachDetailsAsCSV";
            }

            public static class Emails
            {
                public static readonly string Name = "Emails";

                public static class Item
                {
                    public static readonly string Value = "Value";
                    public static readonly string Enabled = "Enabled";
                }
            }

            /// <summary>
            /// These fields are instance members, so they are read through an object such as
            /// Item.AccountInfo. Name and Type both hold "AccountInfo".
            /// </summary>
            public class CommonAccountInfo : InstanceSettingsTemplate<CommonAccountInfo>
            {
                public readonly string Name = "AccountInfo";
                public readonly string Type = "AccountInfo";
                public readonly string UserName = "UserName";
                public readonly string Password = "Password";
            }

            public class CommonAppAccountInfo : InstanceSettingsTemplate<CommonAppAccountInfo>
            {
                public readonly string Name = "AppAccountInfo";
                public readonly string Type = "AppAccountInfo";
                public readonly string AppID = "AppID";
                public readonly string AppSecret = "AppSecret";
            }

            public static class ReportingSettings
            {
                public static readonly string Name = "ReportingSettings";
                public static readonly string Database = "Database";
                public static readonly string Enabled = "Enabled";
                public static readonly string Password = "Password";
                public static readonly string UseDefault = "UseDefault";
                public static readonly string UserName = "UserName";
                public static readonly string WindowsAuthentication = "WindowsAuthentication";
            }
        }
    }

    /// <summary>
    /// Its keys are instance fields, reached through Workstation.GetDefault().
    /// </summary>
    public class Workstation : InstanceSettingsTemplate<Workstation>
    {
        public readonly string Name = "Workstation";
        public readonly string Enabled = "Enabled";
    }

    /// <summary>
    /// Adds the DefaultAccount key. Its protected constructor keeps it out of the new() constraint,
    /// so it holds its own singleton. Its GetDefault hides the inherited one:
    /// AccountInfo.GetDefault() and CommonAccountInfo.GetDefault() return two different objects.
    /// </summary>
    public class AccountInfo : ManagedObjects.Item.CommonAccountInfo
    {
        private static readonly AccountInfo defaultInstance = new AccountInfo();
        public readonly string DefaultAccount = "DefaultAccount";

        protected AccountInfo() { }

        public static AccountInfo GetDefault()
        {
            return defaultInstance;
        }
    }

    /// <summary>
    /// Mirrors AccountInfo for the app-account keys. Its own GetDefault hides the inherited one and
    /// returns this class's single instance.
    /// </summary>
    public class AppAccountInfo : ManagedObjects.Item.CommonAppAccountInfo
    {
        private static readonly AppAccountInfo defaultInstance = new AppAccountInfo();

        protected AppAccountInfo() { }

        public static AppAccountInfo GetDefault()
        {
            return defaultInstance;
        }
    }
}
