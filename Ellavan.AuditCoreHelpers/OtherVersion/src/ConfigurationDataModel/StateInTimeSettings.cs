namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    /// <summary>
    /// Represents State-In-Time settings.
    /// </summary>
    public class StateInTimeSettings
    {
        /// <summary>
        /// Enabling flag.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Flag which indicates is it State-In-Time incremental update.
        /// </summary>
        public bool IncrementalUpdate { get; set; }

        /// <summary>
        /// State-In-Time import days setting.
        /// </summary>
        public int ImportDays { get; set; }

        /// <summary>
        /// Flag which indicates is it Store-Effective-Permissions.
        /// </summary>
        public bool EffectivePermissions { get; set; }
    }
}
