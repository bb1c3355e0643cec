/*
 * Wraps the common status so that SPO container classification failures are recorded under a lock
 * policy. GetSpoContainerStatus pairs the base container status with the inner SPO container
 * status for the same id. The returned wrapper takes the lock around each classification-failure
 * call before forwarding it to the inner SPO status. Item status lookups pass straight to the base
 * common status with no extra locking here.
 */
using System;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Sit.StatusStorage;
using Ellavan.Spa.Common.Sit.StatusStorage.Decorator;

namespace Ellavan.O365.Spa.Sit.Status
{
    internal class SpoCommonStatusLockPolicyDecorator : BaseSpoCommonStatusWrapper<CommonStatusLockPolicyDecorator>, ISpoCommonStatus
    {
        private readonly ISpoCommonStatus m_spoCommonStatus;
        private readonly ILockPolicy m_lockPolicy;

        public SpoCommonStatusLockPolicyDecorator(CommonStatusLockPolicyDecorator baseCommonStatus, 
            ISpoCommonStatus spoCommonStatus, ILockPolicy lockPolicy) 
            : base(baseCommonStatus)
        {
            m_spoCommonStatus = spoCommonStatus;
            m_lockPolicy = lockPolicy;
        }

        /// <summary>
        /// A new wrapper is built on each call, but all wrappers share this object's lock policy
        /// instance, so every container returned from here locks through one policy.
        /// </summary>
        public override ISpoContainerStatus GetSpoContainerStatus(Guid containerId)
        {
            return new SpoContainerStatusLockPolicyDecorator(
                baseCommonStatus.GetContainerStatus(containerId),
                m_spoCommonStatus.GetSpoContainerStatus(containerId), 
                m_lockPolicy);
        }

        public override IItemStatus GetItemStatus(HostItemKey key)
        {
            return baseCommonStatus.GetItemStatus(key);
        }

        /// <summary>
        /// Only the three classification-failure methods are overridden; they forward to the inner
        /// SPO container status, not to the base container status given to the base constructor.
        /// </summary>
        private sealed class SpoContainerStatusLockPolicyDecorator : BaseSpoContainerStatusWrapper
        {
            private readonly ISpoContainerStatus m_spoContainerStatus;
            private readonly ILockPolicy m_lockPolicy;

            public SpoContainerStatusLockPolicyDecorator(IContainerStatus baseStatusWriter, ISpoContainerStatus spoContainerStatus, ILockPolicy lockPolicy)
                : base(baseStatusWriter)
            {
                m_spoContainerStatus = spoContainerStatus;
                m_lockPolicy = lockPolicy;
            }

            public override void AddClassificationContainerFailed(Exception ex)
            {
                // The using block disposes the AutoLock once the inner call returns or throws, so
                // the forwarded write stays within the lock's scope.
                using (new AutoLock(m_lockPolicy))
                {
                    m_spoContainerStatus.AddClassificationContainerFailed(ex);
                }
            }

            public override void AddClassificationItemFailed(Exception ex, HostItemKey key)
            {
                using (new AutoLock(m_lockPolicy))
                {
                    m_spoContainerStatus.AddClassificationItemFailed(ex, key);
                }
            }

            public override void AddClassificationItemFailed(Exception ex)
            {
                using (new AutoLock(m_lockPolicy))
                {
                    m_spoContainerStatus.AddClassificationItemFailed(ex);
                }
            }
        }
    }
}
