/*
 * Looks up every stored object whose ObjectType attribute equals "Team" in the real-time storage
 * opened for the given uid, and yields each match's ObjectId wrapped in a TeamsObject. The storage
 * is created once in the constructor, but the search runs only when the returned sequence is
 * enumerated.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.AzureAd.Snapshot;

namespace Ellavan.O365.AzureAd.EventChangeMatching
{
    internal class TeamsGuidCollectionProvider
    {
        private readonly RealTimeDBStorage _db;

        public TeamsGuidCollectionProvider(string uid)
        {
            _db = new RealTimeDBStorageFactory(uid).CreateRealTimeStorage();
        }

        public IEnumerable<TeamsObject> GetTeamGuids()
        {
            SearchRequest obj = new SearchRequest();
            SearchCriteria item = new SearchCriteria()
            {
                SearchedAttribute = SearchedAttribute.ObjectType
            };
            item.Value.SetValue("Team");
            obj.Criteria.Add(item);
            foreach (var user in _db.GetObjectProperties(obj))
            {
                yield return new TeamsObject()
                {
                    ObjectId = user.ObjectId
                };
            }
        }
    }

    public class TeamsObject
    {
        public Guid ObjectId { get; set; }
    }
}
