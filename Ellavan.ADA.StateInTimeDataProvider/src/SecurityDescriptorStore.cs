/*
 * Deduplicates security descriptors by keying each one on its SDDL text together with its object
 * type. The store hands out one id per distinct key and flags whether the current call added that
 * key.
 */
using Ellavan.ADA.ActiveDirectory.Services.DataAccess;
using Ellavan.ADA.Common;
using Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions;
using Ellavan.Common.StateInTimeUpload;

internal sealed class SecurityDescriptorStore
{
	private IdAssigner<StrongTypedSecurityDescriptor> sdIndex = new IdAssigner<StrongTypedSecurityDescriptor>();
	public void SaveDescriptor(SecurityDescriptorEntity securityDescriptor)
	{
		string strSDDL = securityDescriptor.SecurityDescriptor;
		var strongTypedSD = new StrongTypedSecurityDescriptor(strSDDL, securityDescriptor.ObjectType);

		// The index lives as long as the store, so the same key gets the same id on later calls.
		bool isNew = this.sdIndex.TryGetOrAdd(strongTypedSD, out int id);

		securityDescriptor.IsNew = isNew;
		securityDescriptor.Id = id;
	}
	public SecurityDescriptorEntity CreateEntity(ADObject adObj)
	{
		SecurityDescriptorEntity res = null;
		// A null or empty descriptor gives a null entity. Otherwise Id and IsNew keep their
		// defaults until SaveDescriptor sets them.
		string strSD = adObj.GetSD();

		if (!string.IsNullOrEmpty(strSD))
		{
			res = new SecurityDescriptorEntity
			{
				ObjectType = adObj.m_strObjectType,
				SecurityDescriptor = strSD
			};
		}

		return res;
	}
}
