/*
 * Builds IAzureAdDumper instances that fetch Graph objects through an authenticated connection and
 * pass each one to a processor chain. The factory holds the client, endpoint config, API version
 * and snapshot writer that every dumper it builds shares. The expanded variants build an OData
 * $expand query from the type's field list. AddUniqueFiltering and AddFiltering place a
 * ObjectId-based filter and a snapshot write step after the caller's processor.
 * CreateAuditDataProvider wraps a deferred Graph GetAll call as a data provider.
 */
using System;
using System.Collections.Generic;
using Ellavan.Auditing.Services.MapServices;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Services;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureAd;
using Ellavan.Common.MicrosoftGraph;

namespace Ellavan.O365.AzureAd.Snapshot.SnapshotCollector
{
	public partial class AzureAdDumperFactory
	{
		private readonly IAuthenticatedClient _AuthenticatedClient;
		private readonly AzureAdSnapshotWriter _SnapshotWriter;
		private readonly GraphApiVersion _GraphApiVersion;
		private readonly ApiEndpointConfig _ApiEndpointConfig;

		public AzureAdDumperFactory(
			IAuthenticatedClient authenticatedClient,
			AzureAdSnapshotWriter snapshotWriter,
			GraphApiVersion graphApiVersion,
			ApiEndpointConfig apiEndpointConfig)
		{
			_AuthenticatedClient = authenticatedClient;
			_SnapshotWriter = snapshotWriter;
			_GraphApiVersion = graphApiVersion;
			_ApiEndpointConfig = apiEndpointConfig;
		}

		/// <summary>
		/// Fixed dumper names, passed as dumperName by callers and by the expanded variants below.
		/// </summary>
		public static readonly String UsersDumperName = "Users";
		public static readonly String GroupsDumperName = "Groups";
		public static readonly String DevicesDumperName = "Devices";
		public static readonly String DirectoryRolesDumperName = "DirectoryRoles";
		public static readonly String DirectoryRolesTemplatesDumperName = "DirectoryRoleTemplates";
		public static readonly String SkusDumperName = "Skus";
		public static readonly String ServicePrincipalsDumperName = "ServicePrincipals";

		/// <summary>
		/// Shortest overload: it uses a new ProcessorStub and an empty map list, with the same true
		/// flag and null arguments as the overload below.
		/// </summary>
		public IAzureAdDumper CreateDumper<T>(String dumperName) where T : IGraphObject
		{
			return CreateDumper<T>(dumperName, new ProcessorStub<T>(), new List<IMapCreator<T>>(), null, true, null);
		}

		public IAzureAdDumper CreateDumper<T>(String dumperName, IProcessor<T> processor, IEnumerable<IMapCreator<T>> maps) where T : IGraphObject
		{
			return CreateDumper(dumperName, processor, maps, null, true, null);
		}

		/// <summary>
		/// Directory roles with members expanded inline, using the fixed query "$expand=members"
		/// under DirectoryRolesDumperName.
		/// </summary>
		public IAzureAdDumper CreateDirectoryRoleExpandedMembersDumper(IProcessor<IGraphDirectoryRoleExpandedMembers> processor, IEnumerable<IMapCreator<IGraphDirectoryRoleExpandedMembers>> maps)
		{
			return CreateDumper(DirectoryRolesDumperName, processor, maps, "$expand=members", true, null);
		}

		public IAzureAdDumper CreateUserExpandedManagerDumper(IProcessor<IGraphUserExpandedManager> processor, IEnumerable<IMapCreator<IGraphUserExpandedManager>> maps)
		{
			// The manager $select list is the type's own field list, with UserPrincipalName
			// (matched in any case) swapped for "Manager/$ref". For example, fields ObjectId and
			// UserPrincipalName give "$expand=Manager($select=ObjectId,Manager/$ref)".
			String[] fields = GraphObjectTypesHelper.GetGraphObjectFields(typeof(IGraphUserExpandedManager), _GraphApiVersion);
			List<String> searchFields = new List<string>();

			foreach (string field in fields)
			{
				if (string.Equals(field, "UserPrincipalName", StringComparison.OrdinalIgnoreCase))
				{
					searchFields.Add("Manager/$ref");
				}
				else
				{
					searchFields.Add(field);
				}
			}

			String queryString = "$expand=Manager($select=" + String.Join(",", searchFields) + ")";

			return CreateDumper(UsersDumperName, processor, maps, queryString, true, null);
		}

		public IAzureAdDumper CreateGroupExpandedMembersDumper(IProcessor<IGraphGroupExpandedMembers> processor, IEnumerable<IMapCreator<IGraphGroupExpandedMembers>> maps)
		{
			// Same construction for group members, except ObjectId (any case) is renamed to Id.
			// For example, fields ObjectId and DisplayName give
			// "$expand=Members($select=Id,DisplayName)"; the order follows GetGraphObjectFields.
			String[] fields = GraphObjectTypesHelper.GetGraphObjectFields(typeof(IGraphGroupExpandedMembers), _GraphApiVersion);
			List<String> searchFields = new List<string>();

			foreach (string field in fields)
			{
				if (string.Equals(field, "ObjectId", StringComparison.OrdinalIgnoreCase))
				{
					searchFields.Add("Id");
				}
				else
				{
					searchFields.Add(field);
				}
			}

			String queryString = "$expand=Members($select=" + String.Join(",", searchFields) + ")";

			return CreateDumper(UsersDumperName, processor, maps, queryString, true, null);
		}

		/// <summary>
		/// The write step is not called directly: it sits inside a FilteredProcessor whose
		/// UniqueFilter is keyed on ObjectId, and this runs after the caller's processor in the
		/// composite.
		/// </summary>
		private IProcessor<T> AddUniqueFiltering<T>(IProcessor<T> processor, IEnumerable<IMapCreator<T>> maps) where T : IGraphObject
		{
			GraphObjectSnapshotSerializer<T> serializer = new GraphObjectSnapshotSerializer<T>(maps);
			IProcessor<T> writeProcessor = new SnapshotWriteProcessor<T>(_SnapshotWriter, serializer);
			IProcessor<T> filterProcessor = new FilteredProcessor<T>(new UniqueFilter<T, String>(e => e.ObjectId), writeProcessor);

			return new CompositeProcessor<T>(processor, filterProcessor);
		}

		/// <summary>
		/// Here the filter and the writer are separate links in the composite, with
		/// GraphObjectFilteringProcessor placed between the caller's processor and the write step.
		/// Each variant builds its own serializer but writes to the shared snapshot writer.
		/// </summary>
		private IProcessor<T> AddFiltering<T>(IProcessor<T> processor, IEnumerable<IMapCreator<T>> maps) where T : IGraphObject
		{
			GraphObjectSnapshotSerializer<T> serializer = new GraphObjectSnapshotSerializer<T>(maps);
			IProcessor<T> writeProcessor = new SnapshotWriteProcessor<T>(_SnapshotWriter, serializer);
			IProcessor<T> filterProcessor = new GraphObjectFilteringProcessor<T>();

			return new CompositeProcessor<T>(processor, filterProcessor, writeProcessor);
		}

		private IAuditDataProvider<T> CreateAuditDataProvider<T>(String fields, String queryString, bool withUniqueFiltration) where T : IGraphObject
		{
			// A new connection and a typed Graph API are built on each call, from the factory
			// singleton and the stored client, endpoint and version.
			IGraphObjectsApiFactory factory = GraphObjectsApiFactory.GraphObjectsApiFactoryInstance;
			IGraphApiConnection connection = factory.CreateGraphApiConnection(_AuthenticatedClient, _ApiEndpointConfig, _GraphApiVersion);
			IGraphObjectsApi<T> graphApi = factory.CreateGraphObjectsApi<T>(connection);

			// GetAll sits inside a lambda, so no Graph request is made here; it runs when the
			// wrapper invokes the delegate, with fields, the unique-filtration flag and
			// queryString captured as given.
			AuditDataProviderWrap<T> result = new AuditDataProviderWrap<T>(() =>
				graphApi.GetAll(connection, fields, withUniqueFiltration, queryString));

			return result;
		}
	}
}
