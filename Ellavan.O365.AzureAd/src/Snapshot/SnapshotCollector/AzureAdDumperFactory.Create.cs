// The lost half of AzureAdDumperFactory: the dumper that the public Create* methods build, from
// the other half's parts: the Graph data provider, and the processor chain that filters the
// objects (unique by object id, or by GraphObjectFilteringProcessor) and writes them with their
// maps into the snapshot.
using System;
using System.Collections.Generic;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Services.MapServices;
using Ellavan.Common.AzureApi;
using Ellavan.Common.MicrosoftGraph;

namespace Ellavan.O365.AzureAd.Snapshot.SnapshotCollector
{
	public partial class AzureAdDumperFactory
	{
		/// <summary>With no field list, the type's Graph fields for the factory's API version are asked for.</summary>
		private IAzureAdDumper CreateDumper<T>(String dumperName, IProcessor<T> processor, IEnumerable<IMapCreator<T>> maps,
			String queryString, bool withUniqueFiltration, String fields) where T : IGraphObject
		{
			if (fields == null)
			{
				fields = String.Join(",", GraphObjectTypesHelper.GetGraphObjectFields(typeof(T), _GraphApiVersion));
			}

			IAuditDataProvider<T> provider = CreateAuditDataProvider<T>(fields, queryString, withUniqueFiltration);
			IProcessor<T> chain = withUniqueFiltration ? AddUniqueFiltering(processor, maps) : AddFiltering(processor, maps);

			return new AzureAdDumper<T>(provider, chain, dumperName);
		}
	}
}
