/*
 * Decides whether a wrapped WorkerController may continue, based on two checks by the version
 * validator. The state starts as Disable, and while it stays there every Continue call validates
 * the configuration version again. Once that check passes the state becomes Enable and is never
 * set back. From then on only the service-enabled check and the wrapped Continue are consulted.
 */
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;

namespace Ellavan.DataClassification.Core
{
    internal class ServiceWorkerController : IWorkerController
    {
        private readonly IWorkerController nativeWorkerController = new WorkerController();
        private IDataClassificationVersionValidator versionValidator;
        private ServiceControllerState state;
        private readonly ILogWriter logWriter;

        public ServiceWorkerController(IDataClassificationVersionValidator versionValidator, ILogWriter logWriter)
        {
            this.State_(ServiceControllerState.Disable);
            this.VersionValidator_(versionValidator);
            this.logWriter = logWriter;
        }

        private IDataClassificationVersionValidator VersionValidator => this.versionValidator;

        private void VersionValidator_(IDataClassificationVersionValidator x)
        {
            this.versionValidator = x;
        }

        private ServiceControllerState State => this.state;

        private void State_(ServiceControllerState x)
        {
            this.state = x;
        }

        private ILogWriter LogWriter => this.logWriter;

        private ServiceControllerState UpdateState()
        {
            return this.TestVersion() ? ServiceControllerState.Enable : ServiceControllerState.Disable;
        }

        private bool TestVersion()
        {
            return this.VersionValidator.ValidateConfigurationVersion();
        }

        public bool Continue()
        {
            if (this.State == ServiceControllerState.Enable)
            {
                // In the enabled state the configuration version is not checked again. The wrapped
                // Continue runs only when the service-enabled check passes.
                return this.IsServiceEnabled() && this.nativeWorkerController.Continue();
            }

            // This is reached only while disabled. A successful validation here switches the
            // state, so later calls take the branch above.
            this.State_(this.UpdateState());
            if (this.State == ServiceControllerState.Disable)
            {
                this.LogWriter.TraceInformation("Service should be updated - product update detected.");
            }

            // This runs even if the state is still Disable, so its trace message is logged on
            // every such call.
            if (!this.IsServiceEnabled())
            {
                return false;
            }

            return this.State == ServiceControllerState.Enable && this.nativeWorkerController.Continue();
        }

        private bool IsServiceEnabled()
        {
            if (!this.VersionValidator.ValidateIsServiceEnable())
            {
                this.LogWriter.TraceInformation("Service can not work with disk crawler 4.0 or Data discovery 1.0");
                return false;
            }

            return true;
        }

        private enum ServiceControllerState
        {
            Enable = 0,
            Disable = 1
        }
    }
}
