/*
 * Maps session identifiers to ItemInfo values, with add, lookup and removal operations.
 */
using System;
using Ellavan.UAVR.AuditArchive;

namespace UAVRServer
{
    public interface ISessionsMap
    {
        void AddSession(Guid sessionId, ItemInfo itemInfo);
        ItemInfo GetItemInfo(Guid sessionId);
        void RemoveSession(Guid sessionId);
    }
}
