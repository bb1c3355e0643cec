/*
 * An abstract importer that holds lookup maps for its subclasses and writes effective group
 * membership through the bulk data manager. Principals are looked up by id or by object id, and
 * permission level ids go through an int-to-int map. ACLs are mapped to Guids, and ACLs that are
 * equal apart from entry order share one key. Shared-scope membership is written with spGroupOnly
 * false. Each site-collection pass writes with spGroupOnly true and then clears the scoped groups
 * from the bag.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;
using Ellavan.Common.SitLib.Upload.Importer.Common;
using Ellavan.Common.SitLib.Utils;

namespace Ellavan.Spa.Common.Sit.Upload.Importer.Farm
{
	public abstract class SpImporter : CommonImporter
	{
		private bool importRiskAssessmentData;

		protected const int ScAdminAceRef = 0;

		protected const int ScPrimaryAdminAceRef = 1;

		protected const int ScSecondaryAdminAceRef = 2;

		protected Dictionary<int, PrincipalInfo> principalIdToInfoMap = new Dictionary<int, PrincipalInfo>();

		protected Dictionary<int, PrincipalInfo> principalObjectIdToInfoMap = new Dictionary<int, PrincipalInfo>();

		protected Dictionary<int, int> permissionLevelIdMap = new Dictionary<int, int>();

		/// <summary>
		/// AclComparer sends ACLs with the same type, the same inheritance flag and the same
		/// entries, in any order, to the same entry.
		/// </summary>
		protected Dictionary<IConfRepSecurityValue2, Guid> aclIdMap = new Dictionary<IConfRepSecurityValue2, Guid>(new AclComparer());

		protected MembershipBag mbag = new MembershipBag();

		public bool ImportRiskAssessmentData
		{
			get
			{
				return importRiskAssessmentData;
			}
			set
			{
				importRiskAssessmentData = value;
			}
		}

		public SpImporter(string mpItemName, BulkDataManager bdm, ImportStateSwitcher switcher, ICancellationToken ct, ITraceLogger trace)
			: base(mpItemName, bdm, switcher, ct, trace)
		{
			this.mpItemName = mpItemName;
			this.bdm = bdm;
			this.switcher = switcher;
		}

		protected override void ImportSharedScopeMembership()
		{
			WriteMembership(spGroupOnly: false);
		}

		/// <summary>
		/// Only the site-collection pass clears the bag, and only its scoped-group membership, so the
		/// next site collection starts without it. The shared-scope membership, loaded once, stays.
		/// </summary>
		protected override void ImportSiteCollectionScopeMembership()
		{
			WriteMembership(spGroupOnly: true);
			mbag.Clear(scopedGroupOnly: true);
		}

		protected void WriteMembership(bool spGroupOnly)
		{
			mbag.TrimExcess();
			foreach (int principalId in mbag.PrincipalCollection)
			{
				// The indexer throws KeyNotFoundException if the bag holds an id, or yields a
				// member-of id, that is missing from principalObjectIdToInfoMap, so that map must
				// be filled before membership is written.
				PrincipalInfo principalInfo = principalObjectIdToInfoMap[principalId];
				if (!principalInfo.EffectiveMemberOfRequired)
				{
					continue;
				}
				foreach (int memberOfId in mbag.ComputeEffectiveMemberOf(principalId, spGroupOnly))
				{
					// Each membership pair is written by the two principals' object Guids, not by
					// their integer ids.
					bdm.WriteEffectiveMembership(principalInfo.ObjectGuid, principalObjectIdToInfoMap[memberOfId].ObjectGuid);
				}
			}
		}

		/// <summary>
		/// Per-site-collection state: Id and RootSiteId are fixed by the constructor, and Url is
		/// set there but can change. ObjectId, LockAclId and AdmAclId are assigned later, and
		/// LockAclId stays null until then.
		/// </summary>
		protected abstract class SiteCollectionInfo
		{
			private readonly int id;

			private int objectId;

			private string url;

			private readonly int rootSiteId;

			private Guid? lockAclId;

			private Guid admAclId;

			public abstract string SegmentIdString
			{
				get;
			}

			public SiteCollectionInfo(int scId, string url, int rootSiteId)
			{
				id = scId;
				Url = url;
				this.rootSiteId = rootSiteId;
			}

			public int Id
			{
				get
				{
					return id;
				}
			}

			public int ObjectId
			{
				get
				{
					return objectId;
				}
				set
				{
					objectId = value;
				}
			}

			public string Url
			{
				get
				{
					return url;
				}
				set
				{
					url = value;
				}
			}

			public int RootSiteId
			{
				get
				{
					return rootSiteId;
				}
			}

			public virtual Guid? LockAclId
			{
				get
				{
					return lockAclId;
				}
				set
				{
					lockAclId = value;
				}
			}

			public virtual Guid AdmAclId
			{
				get
				{
					return admAclId;
				}
				set
				{
					admAclId = value;
				}
			}
		}
	}
}
