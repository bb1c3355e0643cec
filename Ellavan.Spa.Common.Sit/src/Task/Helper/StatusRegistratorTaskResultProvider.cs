/*
 * Wraps another status registrator and forwards every call to it, while recording whether any
 * failure was reported so the caller can read one overall TaskResult afterwards. The result starts
 * as Succeeded. Each of the three Failed methods switches it to Failed before forwarding. Success
 * and warning calls only forward and leave the result unchanged. Only the constructor sets
 * Succeeded, so once Failed the result stays Failed for the life of the instance.
 */
using System;

using Ellavan.Spa.Common.Core.Configurations;

using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.Spa.Common.Sit.Task.Helper {
    internal class StatusRegistratorTaskResultProvider : IStatusRegistrator {
        #region Private Fields

        private readonly IStatusRegistrator _statusRegistrator;

        /// <summary>
        /// Overall outcome of everything reported through this instance; read through the
        /// TaskResult property.
        /// </summary>
        private TaskResult _taskResult;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Chains to the private constructor first, so the result is already Succeeded when the
        /// inner registrator is stored; a null inner registrator is rejected by
        /// Throw.IfNullElseReturn.
        /// </summary>
        public StatusRegistratorTaskResultProvider(IStatusRegistrator statusRegistrator) : this() =>
            _statusRegistrator = Throw.IfNullElseReturn(statusRegistrator, nameof(statusRegistrator));

        private StatusRegistratorTaskResultProvider() => _taskResult = TaskResult.Succeeded;

        #endregion Public Constructors

        #region Public Properties

        public TaskResult TaskResult => _taskResult;

        #endregion Public Properties

        #region Private Methods

        private void SetFailed() => _taskResult = TaskResult.Failed;
        
        #endregion Private Methods

        #region Public Methods

        public void AddCommonFailed(string name, Exception exception) {
            // The result is marked Failed before forwarding, so it reads Failed even if the inner
            // registrator throws.
            SetFailed();
            _statusRegistrator.AddCommonFailed(name, exception);
        }

        public void AddContainerFailed(string name, Guid containerId, Exception exception) {
            SetFailed();
            _statusRegistrator.AddContainerFailed(name, containerId, exception);
        }

        public void AddItemFailed(string name, HostItemKey itemKey, Exception exception) {
            SetFailed();
            _statusRegistrator.AddItemFailed(name, itemKey, exception);
        }

        public void AddCommonSucceeded(string name) => _statusRegistrator.AddCommonSucceeded(name);

        /// <summary>
        /// Warnings are forwarded but do not change the result, so a run with only warnings still
        /// reports Succeeded.
        /// </summary>
        public void AddCommonWarning(string name, Exception exception) => _statusRegistrator.AddCommonWarning(name, exception);

        public void AddContainerSucceeded(string name, Guid containerId) =>
            _statusRegistrator.AddContainerSucceeded(name, containerId);

        public void AddContainerWarning(string name, Guid containerId, Exception exception) =>
            _statusRegistrator.AddContainerWarning(name, containerId, exception);

        public void AddItemSucceeded(string name, HostItemKey itemKey) => _statusRegistrator.AddItemSucceeded(name, itemKey);

        public void AddItemWarning(string name, HostItemKey itemKey, Exception exception) =>
            _statusRegistrator.AddItemWarning(name, itemKey, exception);

        #endregion Public Methods
    }
}
