/*
 * Keeps, for each site collection id, the set of guest or SharePoint-user principals seen, and
 * guards every read and write with the injected lock policy. Both Put overloads register the site
 * collection id even when nothing passes the filter, so a later Get returns an empty set for it.
 * The lookup by principal id scans all sets and returns the owning site collection id, or
 * int.MinValue when none holds it.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.IdGenerator
{
	using Ellavan.O365.Spa.Sit.Collect.ObjectModel;
	using Ellavan.Spa.Common;
	using Ellavan.Spa.Common.ContextProvider;
	using System.Collections.Generic;
	using System.Linq;

	internal class SiteCollectionPrincipalsConsumer : ISiteCollectionPrincipalsConsumer
	{
		/// <summary>
		/// Sentinel returned by Get(long) when no stored set holds a principal with the requested
		/// id, so callers must test for it rather than treat it as a real site collection id.
		/// </summary>
		private static readonly int invalidSiteCollectionId = int.MinValue;

		/// <summary>
		/// A key with an empty set means the site collection was put but had no qualifying
		/// principals.
		/// </summary>
		private readonly Dictionary<int, HashSet<Principal>> principalsBySiteCollectionId;
		private readonly ILockPolicy locker;

		public SiteCollectionPrincipalsConsumer(ILockPolicy locker)
		{
			this.principalsBySiteCollectionId = new Dictionary<int, HashSet<Principal>>();
			this.locker = Throw.IfNullElseReturn(locker, nameof(locker));
		}

		public void Put(int siteCollectionId, Principal instance)
		{
			using (new AutoLock(this.locker))
			{
				// Null principals and those that are neither guests nor SharePoint users are not
				// stored, but the id is still registered with an empty set.
				if (instance == null || !instance.IsGuestOrSpUser())
				{
					if (!this.principalsBySiteCollectionId.ContainsKey(siteCollectionId))
					{
						this.principalsBySiteCollectionId.Add(siteCollectionId, new HashSet<Principal>());
					}
					return;
				}

				if (!this.principalsBySiteCollectionId.ContainsKey(siteCollectionId))
				{
					this.principalsBySiteCollectionId.Add(
						siteCollectionId,
						new HashSet<Principal>(
							instance.ToEnumerable()));
					return;
				}

				// HashSet.Add leaves the set unchanged when an equal principal is already present,
				// so repeated puts add no duplicates.
				this.principalsBySiteCollectionId[siteCollectionId].Add(instance);
			}
		}

		public void Put(int siteCollectionId, IEnumerable<Principal> instances)
		{
			using (new AutoLock(this.locker))
			{
				if (instances == null)
				{
					if (!this.principalsBySiteCollectionId.ContainsKey(siteCollectionId))
					{
						this.principalsBySiteCollectionId.Add(siteCollectionId, new HashSet<Principal>());
					}
					return;
				}
				// Uses the same filter as the single-item Put, dropping nulls and non-guest,
				// non-user principals; an empty result still creates the key below.
				var hashSet = instances.Where(instance => instance != null && instance.IsGuestOrSpUser()).ToHashSet();
				if (!this.principalsBySiteCollectionId.ContainsKey(siteCollectionId))
				{
					this.principalsBySiteCollectionId.Add(
						siteCollectionId,
						new HashSet<Principal>(hashSet));
					return;
				}
				this.principalsBySiteCollectionId[siteCollectionId].AddRange(hashSet);
			}
		}

		public HashSet<Principal> Get(int siteCollectionId)
		{
			using (new AutoLock(this.locker))
			{
				// Returns a copy of the stored set, so callers that change it do not change this
				// consumer's state outside the lock.
				var hashSet = !this.principalsBySiteCollectionId.ContainsKey(siteCollectionId) ? new HashSet<Principal>() : new HashSet<Principal>(this.principalsBySiteCollectionId[siteCollectionId] ?? new HashSet<Principal>());
				return hashSet;
			}
		}

		public int Get(long principalId)
		{
			using (new AutoLock(this.locker))
			{
				foreach (var kvp in this.principalsBySiteCollectionId)
				{
					var hashSet = kvp.Value;
					// This is a linear scan over every set; if the id occurs under several site
					// collections, the key the dictionary enumerates first is returned.
					if (hashSet.Any(principal => principal.Id == principalId))
					{
						return kvp.Key;
					}
				}
				return invalidSiteCollectionId;
			}
		}
	}
}
