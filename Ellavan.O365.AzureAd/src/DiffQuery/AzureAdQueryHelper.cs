/*
 * Fetches the property values of a directory user, group, contact or device through the Graph
 * connection, and keeps each result in an LRU cache keyed by object id. GetObjectProperties first
 * checks the cache and only on a miss calls the private query, then stores what comes back. The
 * query never returns null and turns failures into an empty property set. A failed or unknown-type
 * lookup is therefore cached like a real one, and later calls for that id return the empty set
 * without querying again.
 */
using System;
using System.Collections.Generic;
using System.Security;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApiHelper;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.Services;

namespace Ellavan.O365.AzureAd.DiffQuery
{
    public class AzureAdQueryHelper
    {
        private readonly IGraphApiConnection _connection;

        /// <summary>
        /// Keyed only by object id, so a second request for the same id with a different objectType
        /// still gets the first cached result.
        /// </summary>
        private readonly LruCache<Guid, AzureAdQueryResult> _cache = new LruCache<Guid, AzureAdQueryResult>();

        public AzureAdQueryHelper(IGraphApiConnection connection)
        {
            _connection = connection;
        }

        public AzureAdQueryResult GetObjectProperties(Guid objectId, string objectType)
        {
            // A null from the cache is treated as a miss. queryAzureAdObject never returns null,
            // so after the Add below the same id is served from the cache until it is evicted.
            AzureAdQueryResult result = _cache.Get(objectId);
            if (result == null)
            {
                result = queryAzureAdObject(objectId, objectType);
                _cache.Add(objectId, result);
            }

            return result;
        }

        /// <summary>
        /// Type names are matched case-insensitively. Any type other than User, Group, Contact or
        /// Device falls through every branch and returns an empty property dictionary.
        /// </summary>
        private AzureAdQueryResult queryAzureAdObject(Guid objectId, string objectType)
        {
            // Pre-set to an empty dictionary so that an unknown type or a thrown exception still
            // produces a usable result.
            IDictionary<string, string> properties = new Dictionary<string, string>();
            try
            {
                IGraphObjectsApiFactory apiFactory = GraphObjectsApiFactory.GraphObjectsApiFactoryInstance;
                if (objectType.EqualsOrdinalIgnoreCase("User"))
                {
                    IGraphObject user = (IGraphObject)apiFactory.CreateGraphObjectsApi<IGraphUser>(_connection).GetByObjectId(_connection, objectId.ToString());
                    properties = user.GetDataMemberPropertyValues();
                }
                else if (objectType.EqualsOrdinalIgnoreCase("Group"))
                {
                    IGraphObject group = (IGraphObject)apiFactory.CreateGraphObjectsApi<IGraphGroup>(_connection).GetByObjectId(_connection, objectId.ToString());
                    properties = group.GetDataMemberPropertyValues();
                }
                else if (objectType.EqualsOrdinalIgnoreCase("Contact"))
                {
                    IGraphObject contact = (IGraphObject)apiFactory.CreateGraphObjectsApi<IGraphContact>(_connection).GetByObjectId(_connection, objectId.ToString());
                    properties = contact.GetDataMemberPropertyValues();
                }
                else if (objectType.EqualsOrdinalIgnoreCase("Device"))
                {
                    IGraphObject device = (IGraphObject)apiFactory.CreateGraphObjectsApi<IGraphDevice>(_connection).GetByObjectId(_connection, objectId.ToString());
                    properties = device.GetDataMemberPropertyValues();
                }
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError($"ERROR while retrieving: {objectId}, exception: {exc}");
            }

            return new AzureAdQueryResult(objectId, properties);
        }
    }
}
