/*
 * Pages objects of one type out of an Azure snapshot for state-in-time reads. ReadNodes keeps the
 * loaded snapshot and an open enumerator between calls. While the cookie compares equal to the
 * last one, it carries on from where it stopped. A different cookie reloads the snapshot and
 * restarts the enumeration. Subclasses choose which storage to read and how each node is built.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Services;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.O365.AzureStateInTimeDataProvider;

internal abstract class SnapshotDataProvider<T> : StateInTimeCommandHandlerBase where T : AzureAdObject
{
    private static readonly TypedNodeBuilder<T> m_AcNodeHelper = new TypedNodeBuilder<T>();
    private IEnumerator<T> m_FileEnum;
    private AzureSnapshot m_Snapshot;
    private StateInTimeCookie m_CookieLast;

    protected override IEnumerable<Ellavan.AuditCore.IACNode> ReadNodes(StateInTimeCookie cookie, int count)
    {
        var items = new List<Ellavan.AuditCore.IACNode>();

        if (!cookie.Equals(m_CookieLast))
        {
            m_FileEnum = null;
            m_Snapshot = SnapshotLoader.GetAzureSnapshot(cookie.Session, cookie.ScopeItem);
            if (m_Snapshot != null)
            {
                var storage = GetSnapshotStorage(m_Snapshot);
                // An empty LastAccessed starts from the first object. Otherwise the storage is
                // passed to TakeAfter with a test on the last accessed id.
                if (cookie.LastAccessed != Guid.Empty)
                    m_FileEnum = storage.TakeAfter(x => x.ObjectId != cookie.LastAccessed).GetEnumerator();
                else
                    m_FileEnum = storage.GetEnumerator();
            }
        }

        // When no snapshot is found, the enumerator stays null and an empty list is returned.
        if (m_FileEnum != null)
        {
            // The loop returns at most count nodes, and fewer when the storage runs out.
            // LastAccessed is updated after each item so the cookie records the current position.
            for (var idx = 0; idx < count && m_FileEnum.MoveNext(); idx++)
            {
                items.Add(CreateNode(m_FileEnum.Current, m_Snapshot));
                cookie.LastAccessed = m_FileEnum.Current.ObjectId;
            }
        }

        m_CookieLast = cookie;
        return items;
    }

    protected abstract SnapshotStorage<T> GetSnapshotStorage(AzureSnapshot azureSnapshot);
    protected abstract Ellavan.AuditCore.IACNode CreateNode(T item, AzureSnapshot azureSnapshot);
}
