/*
 * Turns each snapshot object into a database entity and attaches it to the matching storage of an
 * AzureDatabase, so its rows are buffered until Commit. Begin and End open and close the
 * operator's Azure bulk operation, so calls must run Begin, then Append and Commit, then End.
 * Append returns true for users, directory roles, licenses and non-dynamic groups. It returns
 * false for membership objects and for anything it does not recognise.
 */
using Ellavan.O365.AzureAd.Snapshot;




namespace Ellavan.O365.AzureAd.StateInTime
{
	internal class AzureDatabaseSession : DatabaseSession
	{
		private readonly AzureDatabase database;

		public AzureDatabaseSession(AzureDatabase database) : base()
		{
			this.database = database;
		}

		public override bool Append(object item)
		{
			User user = item as User;
			if (user != null)
			{
				UserEntity userEntity = this.database.UserStorage.Create(user);
				this.database.UserStorage.Attach(userEntity);
				return true;
			}
			DirectoryRole directoryRole = item as DirectoryRole;
			if (directoryRole != null)
			{
				DirectoryRoleEntity directoryRoleEntity = this.database.DirectoryRoleStorage.Create(directoryRole);
				this.database.DirectoryRoleStorage.Attach(directoryRoleEntity);
				return true;
			}
			Sku sku = item as Sku;
			if (sku != null)
			{
				LicenseEntity licenseEntity = this.database.LicenseStorage.Create(sku);
				this.database.LicenseStorage.Attach(licenseEntity);
				// Each license also attaches one service-plan entity per plan it contains.
				foreach (ServicePlanInfo servicePlan in sku.ServicePlans)
				{
					ServicePlanEntity servicePlanEntity = this.database.ServicePlanStorage.Create(servicePlan);
					this.database.ServicePlanStorage.Attach(servicePlanEntity);
				}
				return true;
			}
			Group group = item as Group;
			// Groups whose type is Dynamic or ranks above it fall through and are not stored.
			if (group != null && GroupTypeProvider.GetGroupType(group) < GroupType.Dynamic)
			{
				GroupEntity groupEntity = this.database.GroupStorage.Create(group);
				this.database.GroupStorage.Attach(groupEntity);
				return true;
			}
			MemberOf memberOf = item as MemberOf;
			if (memberOf != null)
			{
				GroupMemberEntity groupMemberEntity = this.database.GroupMemberStorage.Create(memberOf.Group, memberOf.Member);
				this.database.GroupMemberStorage.Attach(groupMemberEntity);
				// Membership links are stored but report false, unlike the directory objects
				// above.
				return false;
			}
			NestedSetNode<NsGroup> nestedSetNode = item as NestedSetNode<NsGroup>;
			if (nestedSetNode != null)
			{
				// The node's Id records which root tree it came from, so nodes from different
				// roots stay apart.
				GroupMembershipEntity groupMembershipEntity = this.database.GroupMembershipStorage.Create(nestedSetNode.Item, nestedSetNode.Id);
				this.database.GroupMembershipStorage.Attach(groupMembershipEntity);
				return false;
			}
			return false;
		}

		public override void Begin()
		{
			this.database.DatabaseOperator.InitAzureBulkOperation();
		}

		public override void Commit()
		{
			this.database.Commit();
		}

		public override void End()
		{
			this.database.DatabaseOperator.EndAzureBulkOperation();
		}
	}
}
