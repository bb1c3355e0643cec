using System;

using Ellavan.Spa.Common.Core;

namespace Ellavan.O365.Spa.Core.Services
{
    /// <summary>
    /// A commons service configuration settings. 
    /// </summary>
    public static class ServiceConfiguration
    {
        /// <summary>
        /// Each mutex name is prefixed with the audit system id so separate products on one machine
        /// use separate locks.
        /// </summary>
        public static readonly string HostConfigMutexName = String.Format(@"{0}_255F8CE3-A675-42C0-AEE0-0C50640C38F3", ProductInfo.Get().AuditSystemId);
        public static readonly string HostHealthDataProviderMutexName = String.Format(@"{0}_21FA8B32-D4E0-4AE4-8328-392421114559", ProductInfo.Get().AuditSystemId);

        /// <summary>
        /// Has no product prefix, so every product on the machine shares this lock.
        /// </summary>
        public static readonly string AicHostNameCacheMutexName = "DCA3337E-9F37-418E-8968-1A2068EC4858";
        
        /// <summary>
        /// The time to wait a processes complete a stop commands. 
        /// If service doesn't stop in this time it will be aborted.
        /// </summary>
        public static TimeSpan DefaultStopTimeout => new TimeSpan(0, 0, 30);

        /// <summary>
        /// The time to wait to restart scheduled task work if it is in progress you try to stop task.
        /// </summary>
        public static TimeSpan DefaultSynchronizationTaskWaitTimeout => new TimeSpan(1, 0, 0); //1 hour

        /// <summary>
        /// Period between a consecutive execution of scheduled task. 
        /// </summary>
        public static TimeSpan DefaultSynchronizationTaskPeriod => new TimeSpan(0, 10, 0); //10 minutes
    }
}
