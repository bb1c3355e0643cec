// Strings that DeadlockRetryHelper and PrivilegeInfo take from
// Ellavan.Common.SitLib.Ellavan_Audit_4_VMA_NetEnterprise.Resources; the class and its .resx were
// lost from this assembly and are written from those callers (Resources.resx beside this file).
namespace Ellavan.Common.SitLib.Ellavan_Audit_4_VMA_NetEnterprise
{
	internal static class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;

		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
				{
					resourceMan = new global::System.Resources.ResourceManager("Ellavan.Common.SitLib.Ellavan_Audit_4_VMA_NetEnterprise.Resources", typeof(Resources).Assembly);
				}
				return resourceMan;
			}
		}

		internal static string DeadlockOccuredAndOperationWillBeRetried => ResourceManager.GetString("DeadlockOccuredAndOperationWillBeRetried");

		internal static string SQLErrorCollectionIsEmptySinceTheSpecifiedcondition => ResourceManager.GetString("SQLErrorCollectionIsEmptySinceTheSpecifiedcondition");

		internal static string SqlExceptionError_Format_Number_State_Class => ResourceManager.GetString("SqlExceptionError_Format_Number_State_Class");

		internal static string SuccessDescription => ResourceManager.GetString("SuccessDescription");
	}
}
