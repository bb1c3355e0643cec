/*
 * A minimal PSHost for runspaces that have no console. It captures the creating thread's cultures
 * at construction and keeps a fixed instance id. Its UI is either supplied by the caller or a
 * default one. Nested prompts throw, and begin/end application notifications and exit requests are
 * ignored.
 */
using System;
using System.Globalization;
using System.Management.Automation.Host;
using System.Threading;

namespace Ellavan.Common.Powershell.Host
{
    internal class DefaultHost : PSHost
    {
        private readonly PSHostUserInterface _psHostUserInterface;

        /// <summary>
        /// Field initializers run when the host is constructed, so later culture changes on that
        /// thread are not seen.
        /// </summary>
        private CultureInfo _culture = Thread.CurrentThread.CurrentCulture;

        private CultureInfo _uiCulture = Thread.CurrentThread.CurrentUICulture;

        /// <summary>
        /// One Guid is generated per host object and returned unchanged on every read.
        /// </summary>
        private Guid _instanceId = Guid.NewGuid();

        public DefaultHost(PSHostUserInterface hostUserInterface)
        {
            _psHostUserInterface = hostUserInterface;
        }

        public DefaultHost()
        {
            _psHostUserInterface = new DefaultHostUserInterface();
        }

        public override CultureInfo CurrentCulture => _culture;

        public override CultureInfo CurrentUICulture => _uiCulture;

        public override Guid InstanceId => _instanceId;
        public override string Name => "DefaultPowerShellHost";

        public override PSHostUserInterface UI => _psHostUserInterface;

        public override Version Version => new Version(1, 0, 0, 0);

        public override void EnterNestedPrompt() => throw new NotImplementedException("The method 'EnterNestedPrompt' is not implemented.");

        public override void ExitNestedPrompt() => throw new NotImplementedException("The method 'ExitNestedPrompt' is not implemented.");

        public override void NotifyBeginApplication()
        {

        }

        public override void NotifyEndApplication()
        {

        }

        /// <summary>
        /// Exit requests from scripts are ignored, so an exit code passed here is discarded.
        /// </summary>
        public override void SetShouldExit(int exitCode)
        {

        }
    }
}
