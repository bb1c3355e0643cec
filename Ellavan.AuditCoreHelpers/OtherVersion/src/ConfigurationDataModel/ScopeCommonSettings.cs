using System;

namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    /// <summary>
    /// Represents common scope settings for all NetApp related configurations.
    /// </summary>
    public class ScopeCommonSettings
    {
        /// <summary>
        /// Self object Id.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Container object Id.
        /// </summary>
        public Guid ContainerId { get; set; }

        /// <summary>
        /// Self object Name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Self object type.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Account info.
        /// </summary>
        public AccountInfo AccountInfo { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScopeCommonSettings"/> class.
        /// </summary>
        public ScopeCommonSettings()
        {
            // Created up front so AccountInfo is non-null on a fresh instance before any
            // CreateFrom call.
            this.AccountInfo = new AccountInfo();
        }

        /// <summary>
        /// Method inithalizes this object's properties.
        /// </summary>
        /// <param name="settings">A filled out ScopeCommonSettings value.</param>
        public void CreateFrom(ScopeCommonSettings settings)
        {
            // Copies the AccountInfo reference, not a clone, so both settings objects then share
            // one AccountInfo and changes through either show in both.
            this.AccountInfo = settings.AccountInfo;
            // Every field is overwritten; settings must be non-null or this throws
            // NullReferenceException.
            this.ContainerId = settings.ContainerId;
            this.Id = settings.Id;
            this.Name = settings.Name;
            this.Type = settings.Type;
        }
    }
}
