/*
 * Builds a minimal container configuration from just an id and a state-in-time flag. Only Id, the
 * audit-system settings, reporting Enabled and state-in-time Enabled return values. Scopes and the
 * remaining reporting and state-in-time members throw NotSupportedException, so callers must read
 * only the supported members.
 */
using System;
using System.Collections.Generic;
using System.Security;
using Ellavan.Spa.Common.Sit.Deprecated.Configuration.Interfaces;

namespace Ellavan.Spa.Common.Sit.Deprecated.Adapter
{
    class ContainerConfiguration : IContainerConfiguration
    {
        private readonly Guid _containerId;
        private readonly IStateInTimeSettings _stateInTimeSettings;

        #region Constructor

        public ContainerConfiguration(Guid containerId, bool isStateInTimeEnabled)
        {
            _containerId = containerId;

            // Built once, so StateInTime returns the same object on every read.
            _stateInTimeSettings = new StateInTimeSettings(isStateInTimeEnabled);
        }

        #endregion

        #region IContainerConfiguration

        public Guid Id => _containerId;

        /// <summary>
        /// Each read builds a new settings object; it is always enabled, and its ContainerName is
        /// the id's string form.
        /// </summary>
        public IAuditSystemCommonSettings AuditSystem => new AuditSystemCommonSettings(Id);

        /// <summary>
        /// One shared stub serves every container; it reports Enabled as true but throws on every
        /// connection detail.
        /// </summary>
        public IReportingSettings Reporting => ReportingSettingsStub.GetInstance();

        public IStateInTimeSettings StateInTime => _stateInTimeSettings;

        public IEnumerable<IScopeCommonSettings> Scopes => throw new NotSupportedException();

        #endregion

        #region Classes

        class AuditSystemCommonSettings : IAuditSystemCommonSettings
        {
            private readonly Guid _containerId;

            #region Constructor

            public AuditSystemCommonSettings(Guid containerId)
            {
                _containerId = containerId;
            }

            #endregion

            public Guid Id
            {
                get { return _containerId; }
            }

            public string ContainerName => Id.ToString();

            public bool Enabled => true;
        }

        class ReportingSettingsStub : IReportingSettings
        {
            private static readonly ReportingSettingsStub Instance = new ReportingSettingsStub();
            public static ReportingSettingsStub GetInstance()
            {
                return Instance;
            }

            public bool Enabled => true;
            public string Database => throw new NotSupportedException();
            public SecureString Password => throw new NotSupportedException();
            public string SqlServerInstance => throw new NotSupportedException();
            public string UserName => throw new NotSupportedException();
            public bool WindowsAuthentication => throw new NotSupportedException();
        }

        class StateInTimeSettings : IStateInTimeSettings
        {
            private readonly bool _isEnabled;

            public StateInTimeSettings(bool isEnabled)
            {
                _isEnabled = isEnabled;
            }

            public bool Enabled => _isEnabled;
            public IDatabaseLimitsSettings DatabaseLimits => throw new NotSupportedException();

            public ILtsSessionSettings LtsSession => throw new NotSupportedException();

            public IZeroSessionSettings ZeroSession => throw new NotSupportedException();
        }

        #endregion
    }
}
