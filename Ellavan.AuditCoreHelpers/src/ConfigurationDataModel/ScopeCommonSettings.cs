/*
 * Carries the identity, type and credential settings shared by a scope, and can take them over
 * from another instance. The constructor fills AccountInfo and AppAccountInfo so that a fresh
 * instance never has them null. CreateFrom then overwrites every property, including those two,
 * with the source's values.
 */
namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    using System;

    public class ScopeCommonSettings
    {
        private Guid _id;

        private Guid _containerId;

        private Guid _auditedSystemId;

        private string _name;

        private string _type;

        private AccountInfo _accountInfo;

        private AppAccountInfo _appAccountInfo;

        /// <summary>
        /// Without these two assignments, callers reading AccountInfo or AppAccountInfo on a new
        /// object would get null.
        /// </summary>
        public ScopeCommonSettings()
        {
            this.AccountInfo = new AccountInfo();
            this.AppAccountInfo = new AppAccountInfo();
        }

        public Guid Id
        {
            get => this._id;
            set => this._id = value;
        }

        public Guid ContainerId
        {
            get => this._containerId;
            set => this._containerId = value;
        }

        public Guid AuditedSystemId
        {
            get => this._auditedSystemId;
            set => this._auditedSystemId = value;
        }

        public string Name
        {
            get => this._name;
            set => this._name = value;
        }

        public string Type
        {
            get => this._type;
            set => this._type = value;
        }

        public AccountInfo AccountInfo
        {
            get => this._accountInfo;
            set => this._accountInfo = value;
        }

        public AppAccountInfo AppAccountInfo
        {
            get => this._appAccountInfo;
            set => this._appAccountInfo = value;
        }

        public CredentialsType CredentialsType { get; set; }

        /// <summary>
        /// Assigns AccountInfo and AppAccountInfo as-is from the source, so if they are reference
        /// types both settings objects then share them. A null source throws NullReferenceException
        /// on the first line. Nothing is kept from this object's earlier state, including the
        /// instances its constructor created.
        /// </summary>
        public void CreateFrom(ScopeCommonSettings settings)
        {
            this.AccountInfo = settings.AccountInfo;
            this.AppAccountInfo = settings.AppAccountInfo;
            ContainerId = settings.ContainerId;
            this.CredentialsType = settings.CredentialsType;
            Id = settings.Id;
            Name = settings.Name;
            Type = settings.Type;
            AuditedSystemId = settings.AuditedSystemId;
        }
    }
}
