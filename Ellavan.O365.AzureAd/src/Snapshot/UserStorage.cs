/*
 * Serves user lookups and enumeration over a file-backed map keyed by object id, hiding entries
 * the filter rejects. Searches use only the first criterion of a request and return an empty list
 * when there are no criteria. Enumeration also resolves each user's manager from the same map and
 * fills each license assignment's enabled plans from the SKU storage. Users returned by FindAll
 * and FindOne do not go through that step.
 */
using Ellavan.Auditing.Services;
using Ellavan.Common.Services;
using Ellavan.O365.AzureAd.Snapshot;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Ellavan.O365.AzureAd.Snapshot
{
    public class UserStorage : SnapshotStorage<User>
    {
        private readonly SnapshotStorage<Sku> _storage;
        private readonly IFilter<User> _filter;
        private readonly IFileDataMap<Guid, User> _objectIdMap;

        public UserStorage(
            IFileDataMap<Guid, User> objectIdMap,
            SnapshotStorage<Sku> storage,
            IFilter<User> filter = null)
        {
            _objectIdMap = objectIdMap;
            _storage = storage;
            // With no filter given, a FilterStub is used, so the filter calls below never receive
            // a null filter.
            _filter = filter ?? new FilterStub<User>();
        }

        public override IEnumerable<User> FindAll(SearchRequest request)
        {
            return FindInternal(request, false);
        }

        public override User FindOne(SearchRequest request)
        {
            return FindInternal(request, true).FirstOrDefault();
        }

        private IEnumerable<User> FindInternal(SearchRequest request, bool returnFirstAndOne)
        {
            if (request.Criteria.Any())
            {
                var findResult = SnapshotStorageSearcher.SearchObjectId(_objectIdMap, request.Criteria.First(), returnFirstAndOne);
                return _filter.Filter(findResult);
            }

            return new List<User>();
        }

        public override IEnumerator<User> GetEnumerator()
        {
            return GetEntryEnumerable().GetEnumerator();
        }

        #region Private

        private IEnumerable<User> GetEntryEnumerable()
        {
            foreach (var item in _objectIdMap)
            {
                var current = item;
                // A true result from the filter drops the user. Enumeration is lazy, so filtering
                // and post-processing happen one item at a time as the caller iterates.
                if (_filter.Filter(current))
                    continue;

                postprocessUser(current);

                yield return current;
            }
        }

        private void postprocessUser(User current)
        {
            postprocessManager(current);
            postprocessLicenseAssignments(current);
        }

        private void postprocessManager(User current)
        {
            User manager;
            // An empty ManagerId leaves Manager untouched and logs nothing; a non-empty one that
            // is not in the map only logs a warning.
            if (current.ManagerId != Guid.Empty && _objectIdMap.TryGetFirst(current.ManagerId, out manager))
                current.Manager = manager;
            else if (current.ManagerId != Guid.Empty)
                Trace.TraceWarning("Manager with {0} id was not found!", current.ManagerId);
        }

        private void postprocessLicenseAssignments(User user)
        {
            foreach (var assignment in user.AssignedLicenses)
            {
                var searchRequest = new SearchRequest();
                var sc = new SearchCriteria {SearchedAttribute = SearchedAttribute.ObjectId};
                sc.Value.SetValue(assignment.SkuId);
                searchRequest.Criteria.Add(sc);

                // A null SKU storage or an unknown SkuId skips the assignment. Example: SKU plans
                // A, B and C with B disabled add A and C to EnabledPlans.
                var skus = _storage?.FindOne(searchRequest);
                if (skus == null)
                    continue;

                foreach (var plan in skus.ServicePlans)
                    if (!assignment.DisabledPlans.Contains(plan.ServicePlanId))
                        assignment.EnabledPlans.Add(plan.ServicePlanId);
            }
        }

        #endregion
    }
}
