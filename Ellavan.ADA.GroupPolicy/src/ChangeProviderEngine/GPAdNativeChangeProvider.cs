/*
 * Narrows the AD changes returned by the base native provider down to those that touch Group
 * Policy. A change whose object type is itself a Group Policy type passes whole. Any other change
 * is kept only if at least one of its detail entries matches on object type plus property name.
 * Its detail list is then replaced by just the matching entries.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.Common;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.GroupPolicy.Workflow;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
	public class GpAdNativeChangeProvider : NativeChangeProvider
	{
		public GpAdNativeChangeProvider(Ellavan.ADA.Common.Settings.CollectorSettings collectorSettings, Ellavan.AuditCoreHelpers.ConfigurationDataModel.ScopeCommonSettings scopeCommonSettings, Ellavan.ADA.Common.Repository.Repository repository,
			Ellavan.Auditing.Services.IPocketReader<ADChangeElem> pocketReader, List<Ellavan.Auditing.Services.IPocketWriter<ADChangeElem>> pocketWriterList = null)
			: base(collectorSettings, scopeCommonSettings, repository, pocketReader, pocketWriterList)
		{
		}

		public override List<ADChangeElem> GetChanges()
		{
			return filter();
		}

		private List<ADChangeElem> filter()
		{
			var list = new List<ADChangeElem>();
			foreach (var change in base.GetChanges())
			{
				var change1 = change;
				if (GroupPolicyChangeMatcher.IsGroupPolicyChange(change1.strObjectType))
				{
					list.Add(change1);
				}
				else
				{
					var details = change1.arrDetails.Cast<ADChangeDetails>().ToList();
					if (details.Any(c => IsGpChange(change1, c)))
					{
						// Example: a change with three details, one of which matches, comes back
						// with a one-entry detail list; a change with no matching detail is
						// dropped.
						change1.arrDetails = new ArrayList(details.Where(c => IsGpChange(change1, c)).ToArray());
						list.Add(change1);
					}
				}
			}
			return list;
		}

		private bool IsGpChange(ADChangeElem c, ADChangeDetails e)
		{
			return GroupPolicyChangeMatcher.IsGroupPolicyChange(c.strObjectType, e.strPropName);
		}
	}
}
