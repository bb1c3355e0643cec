/*
 * Records SPO container classification failures as log event records in a data set.
 * GetSpoContainerStatus returns a container wrapper that keeps a back reference to this writer. On
 * each failure, the wrapper asks the owner's context provider for a data set writer keyed by the
 * container id text, builds a record from the exception message with the owner's event factory,
 * and appends it. Item status requests go straight to the base storage accessor.
 */
using System;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Sit.StatusStorage;

namespace Ellavan.O365.Spa.Sit.Status
{
    internal class SpoCommonStatusWriter : BaseSpoCommonStatusWrapper<CommonStatusClientStorageAccessor>, ISpoCommonStatus
    {
        private readonly ISpoStateInTimeLogEventFactory m_factory;
        private readonly IContextCreationPolicy<IDataSetWriter<Ellavan.Spa.Common.Core.Logging.LogEventInfo>, string> m_dataContextProvider;

        public SpoCommonStatusWriter(CommonStatusClientStorageAccessor baseCommonStatus,
            ISpoStateInTimeLogEventFactory factory, IContextCreationPolicy<IDataSetWriter<Ellavan.Spa.Common.Core.Logging.LogEventInfo>, string> dataContextProvider) : base(baseCommonStatus)
        {
            m_factory = factory;
            m_dataContextProvider = dataContextProvider;
        }

        public override ISpoContainerStatus GetSpoContainerStatus(Guid containerId)
        {
            // The context key is the container GUID's default ToString text, the hyphenated
            // 36-character form, so every wrapper for the same container asks the provider for the
            // same key.
            return new SpoContainerStatusWriter(baseCommonStatus.GetContainerStatus(containerId), this, containerId.ToString());
        }

        public override IItemStatus GetItemStatus(HostItemKey key)
        {
            return baseCommonStatus.GetItemStatus(key);
        }

        private sealed class SpoContainerStatusWriter : BaseSpoContainerStatusWrapper
        {
            /// <summary>
            /// Back reference used to reach the owner's private factory and context provider, which
            /// a nested class may read directly.
            /// </summary>
            private readonly SpoCommonStatusWriter m_owner;
            private readonly string m_contextInfo;

            public SpoContainerStatusWriter(IContainerStatus baseStatusWriter, SpoCommonStatusWriter owner, string contextInfo)
                : base(baseStatusWriter)
            {
                m_owner = owner;
                m_contextInfo = contextInfo;
            }

            public override void AddClassificationContainerFailed(Exception ex)
            {
                // A data context is requested from the provider on every failure call, and whether
                // it is new or reused is up to the provider. Only the exception message goes into
                // the record, not the exception type or stack trace.
                var dataContext = m_owner.m_dataContextProvider.Create(m_contextInfo);
                dataContext.AppendRecord(m_owner.m_factory.GetContainerClassificationError(ex.Message));
            }

            public override void AddClassificationItemFailed(Exception ex, HostItemKey key)
            {
                var dataContext = m_owner.m_dataContextProvider.Create(m_contextInfo);
                // The keyed overload adds the key's ItemValue to the record; the overload without
                // a key records the message alone.
                dataContext.AppendRecord(m_owner.m_factory.GetItemClassificationError(key.ItemValue, ex.Message));
            }

            public override void AddClassificationItemFailed(Exception ex)
            {
                var dataContext = m_owner.m_dataContextProvider.Create(m_contextInfo);
                dataContext.AppendRecord(m_owner.m_factory.GetItemClassificationError(ex.Message));
            }
        }
    }
}
