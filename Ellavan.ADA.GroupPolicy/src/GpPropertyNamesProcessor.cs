/*
 * Runs property-name processing on a batch of changes through an ADChangeBuilder for one domain.
 * Every omit, added, deleted and modified lookup on that builder is wired to a container that
 * matches nothing, and its type and map tables start empty. The rename flags fixed at construction
 * are passed on each call.
 */
using System.Collections;
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ChangeProcessors;
using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.GroupPolicy
{
    public class GpPropertyNamesProcessor : IChangesProcessor
	{
		private readonly ADChangeBuilder m_ADChangeBuilder;
		public GpPropertyNamesProcessor(string domainName, bool processOmitOnRename = true)
		{
			GpOmitContainer omitC = new GpOmitContainer();
			m_ADChangeBuilder = new ADChangeBuilder(domainName)
									{
										omitPropertyContainer = omitC,
										omitOnRenamePropertyContainer = omitC,
										omitPathContainer = omitC,
										omitObjectContainer = omitC,
										addedPropertiesContainer = omitC,
										deletedPropertiesContainer = omitC,
										modifiedPropertiesContainer = omitC,
										m_PropsType = new Hashtable(),
										m_PropsMap = new Hashtable(),
									};
			m_ProcessOmitOnRename = processOmitOnRename;
		}

		private readonly bool m_ProcessOmitOnRename;
		private readonly bool m_ProcessRegExpOnRename = true;

		public void ProcessChanges(IList<IChange> changes)
		{
			// The list is cast with as, so a list that is not ADChanges reaches ProcessPropNames
			// as null.
			m_ADChangeBuilder.ProcessPropNames(changes as ADChanges, m_ProcessOmitOnRename, m_ProcessRegExpOnRename);
		}
	}
}
