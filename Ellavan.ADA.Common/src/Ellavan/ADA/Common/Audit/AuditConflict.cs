/*
 * Plain data holder that ties one detected audit conflict to a domain controller, policy and
 * domain name, along with the conflict's group and category values; it has no logic, and every
 * property simply reads or writes its backing field.
 */
namespace Ellavan.ADA.Common.Audit
{
	public class AuditConflict
	{
		private string dcName;
		private string policyName;
		private string domainName;
		private ConflictGroups conflictType;
		private ConflictCategories conflictCategories;

		public ConflictGroups ConflictType
		{
			get
			{
				return conflictType;
			}
			set
			{
				conflictType = value;
			}
		}

		public ConflictCategories ConflictCategories
		{
			get
			{
				return conflictCategories;
			}
			set
			{
				conflictCategories = value;
			}
		}

		public string DomainName
		{
			get
			{
				return domainName;
			}
			set
			{
				domainName = value;
			}
		}

		public string PolicyName
		{
			get
			{
				return policyName;
			}
			set
			{
				policyName = value;
			}
		}

		public string DcName
		{
			get
			{
				return dcName;
			}
			set
			{
				dcName = value;
			}
		}
	}
}
