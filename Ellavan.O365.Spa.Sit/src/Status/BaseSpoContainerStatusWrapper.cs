/*
 * Provides a base for container status objects that pass nearly every call straight through to a
 * wrapped IContainerStatus. Error, warning, historical session import and zero session import
 * reports, and Clear, are forwarded unchanged, with no checks or filtering of their own. Only the
 * three classification failure methods are abstract, so each derived class decides how a
 * classification failure of the whole container or of one item gets recorded. The wrapped status
 * is fixed at construction and shared by every forwarded call.
 */
namespace Ellavan.O365.Spa.Sit.Status
{
    using System;

    using Ellavan.Spa.Common.Core.Configurations;
    using Ellavan.Spa.Common.ContextProvider;
    using Ellavan.Spa.Common.Sit.StatusStorage;

    /// <summary>
    /// Декоратор создания ошибок векторов классификации объектов контейнера.
    /// </summary>
    internal abstract class BaseSpoContainerStatusWrapper : ISpoContainerStatus
    {
        /// <summary>
        /// Target of all forwarded calls; set once in the constructor and never replaced.
        /// </summary>
        private readonly IContainerStatus _containerStatus;

        /// <summary>
        /// No null check is made here, so a null status only surfaces when the first forwarded
        /// method dereferences it.
        /// </summary>
        protected BaseSpoContainerStatusWrapper(IContainerStatus containerStatus)
        {
            _containerStatus = containerStatus;
        }

        public void AddError(string msg)
        {
            _containerStatus.AddError(msg);
        }
        public void AddError(string msg, string fullInfo)
        {
            _containerStatus.AddError(msg, fullInfo);
        }

        public void AddWarning(string msg)
        {
            _containerStatus.AddWarning(msg);
        }
        public void AddWarning(string msg, string fullInfo)
        {
            _containerStatus.AddWarning(msg, fullInfo);
        }

        public void AddHistoricalSessionImportContainerFailed(Exception error, DateTime sessionDate)
        {
            _containerStatus.AddHistoricalSessionImportContainerFailed(error, sessionDate);
        }

        public void AddHistoricalSessionImportItemFailed(Exception error, string sessionImportWarningMsg, HostItemKey hostItemKey, DateTime sessionDate)
        {
            _containerStatus.AddHistoricalSessionImportItemFailed(error, sessionImportWarningMsg, hostItemKey, sessionDate);
        }

        public void AddHistoricalSessionImportItemWarning(Exception error, string sessionImportWarningMsg, HostItemKey hostItemKey, DateTime sessionDate)
        {
            _containerStatus.AddHistoricalSessionImportItemWarning(error, sessionImportWarningMsg, hostItemKey, sessionDate);
        }

        /// <summary>
        /// Left abstract so that derived classes choose how container-wide classification failures
        /// are reported; this class does not forward them to the wrapped status.
        /// </summary>
        public abstract void AddClassificationContainerFailed(Exception error);
        public abstract void AddClassificationItemFailed(Exception error, HostItemKey hostItemKey);
        /// <summary>
        /// Overload without a HostItemKey, for item classification failures reported without a key.
        /// </summary>
        public abstract void AddClassificationItemFailed(Exception error);
        public void AddZeroSessionImportContainerFailed(Exception error)
        {
            _containerStatus.AddZeroSessionImportContainerFailed(error);
        }

        public void AddZeroSessionImportItemFailed(Exception error, string sessionItemImportWarningMsg, HostItemKey hostItemKey)
        {
            _containerStatus.AddZeroSessionImportItemFailed(error, sessionItemImportWarningMsg, hostItemKey);
        }

        public void AddZeroSessionImportItemWarning(Exception error, string sessionItemImportWarningMsg, HostItemKey hostItemKey)
        {
            _containerStatus.AddZeroSessionImportItemWarning(error, sessionItemImportWarningMsg, hostItemKey);
        }

        public void Clear(string msg)
        {
            _containerStatus.Clear(msg);
        }
    }
}
