/*
 * Caches one GroupPolicyTemplate per policy GUID for a fixed domain controller and domain name.
 * Each template's version is read from SYSVOL only when that GUID is first requested.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Audit;
using System;
using System.Collections.Generic;



namespace Ellavan.ADA.GroupPolicy
{
	internal class GroupPolicyTemplateManager
	{
		private string domainController;

		private string domainName;

		private Dictionary<Guid, GroupPolicyTemplate> templates = new Dictionary<Guid, GroupPolicyTemplate>();


		public GroupPolicyTemplateManager(string domainController, string domainName)
		{
			SetDomainController(domainController);
			SetDomainName(domainName);
		}

		public string DomainController
		{
			get
			{
				return domainController;
			}
		}

		private void SetDomainController(string value)
		{
			domainController = value;
		}

		public string DomainName
		{
			get
			{
				return domainName;
			}
		}

		private void SetDomainName(string value)
		{
			domainName = value;
		}

		public GroupPolicyTemplate GetGroupPolicyTempate(Guid policyId)
		{
			GroupPolicyTemplate result = null;
			// On a cache miss, the template is built, which reads GPT.INI, and then stored. Later
			// calls for the same GUID return that same instance without reading the file again.
			if (!templates.TryGetValue(policyId, out result))
			{
				result = new GroupPolicyTemplate(DomainController, DomainName, policyId);
				templates.Add(policyId, result);
			}
			return result;
		}
	}
}
