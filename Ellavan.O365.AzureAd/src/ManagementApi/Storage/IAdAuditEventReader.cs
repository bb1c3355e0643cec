/*
 * Reads stored audit events of type T for one operation type. Events are selected by object GUID,
 * by parent and child GUIDs, or by object type and path, and the overloads that take from and to
 * also bound the search by time.
 */
using Ellavan.O365.AzureAdAuditDataModel;
using System;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.ManagementApi.Storage
{
    internal interface IAdAuditEventReader<T>
    {
        IEnumerable<T> GetEvents(Guid objectId, MaapiAzureAdOperation operationType, DateTime from, DateTime to, bool isAll);
        IEnumerable<T> GetLinkedEvents(Guid parentObjectId, Guid objectId, MaapiAzureAdOperation operationType, DateTime from, DateTime to, bool isAll);
        /// <summary>
        /// Same object lookup as the first overload, but with no time range.
        /// </summary>
        IEnumerable<T> GetEvents(Guid objectId, MaapiAzureAdOperation operationType, bool isAll);
        IEnumerable<T> GetEvents(string objectType, string objectPath, MaapiAzureAdOperation operationType, DateTime from, DateTime to, bool isAll);
    }
}
