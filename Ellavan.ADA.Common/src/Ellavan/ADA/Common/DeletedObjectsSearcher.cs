/*
 * Looks up change elements by SID, first in a list of applied changes and then through a
 * TombstoneObjBuilder for the domain, remembering SIDs that came back empty so they are not
 * searched again. If loading the domain parameters failed during construction, every lookup
 * returns null.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Security.Principal;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.CommonServices.ActiveDirectory;

namespace Ellavan.ADA.Common
{
    public class DeletedObjectsSearcher : IAdChangeSearcher
    {
        private List<ADChangeElem> appliedChangesList = new List<ADChangeElem>();
        /// <summary>
        /// Negative cache of SIDs; ignoring case lets SIDs differing only in letter case share one
        /// entry, and it grows for the life of the instance.
        /// </summary>
        private readonly HashSet<string> notFoundInDeletedSids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        TombstoneObjBuilder tombstoneObjBuilder;
        private bool foundDomainParametres = true;

		public DeletedObjectsSearcher(string domain)
        {
			try
			{
				Singleton<DomainConfiguration>.Instance.GetDomainParameters(domain);
			}
			catch
			{
				// Any exception from GetDomainParameters is swallowed; the builder is still
				// created below, but FindBySid never reaches it.
				foundDomainParametres = false;
			}
            
			tombstoneObjBuilder = new TombstoneObjBuilder(domain);
        }
		

        public ADChangeElem FindBySid(string sid)
        {
            if (!foundDomainParametres || notFoundInDeletedSids.Contains(sid)) return null;

            // Matches compare ObjectSid ignoring case, and the first match in list order wins.
            var searchResult = SearchInAppliedChanges(sid);
            if (searchResult != null) return searchResult;

            searchResult = tombstoneObjBuilder.FindBySid(sid);

            if (searchResult == null)
            {
                notFoundInDeletedSids.Add(sid);
            }

            return searchResult;
        }

        private ADChangeElem SearchInAppliedChanges(string sid)
        {
            foreach(var appliedChange in appliedChangesList)
            {
                if (appliedChange.ObjectSid.EqualsCaseInsensitive(sid)) return appliedChange;
            }
            return null;
        }
    }
}
