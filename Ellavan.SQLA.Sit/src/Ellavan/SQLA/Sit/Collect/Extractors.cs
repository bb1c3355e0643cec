// The extractors SnapshotCollector's job lists name (GetServerAcquisitions, GetDatabaseAcquisitions),
// missing from the tree. Where a collect job of the tree reads the same kind, the extractor is that
// job under the list's name. The others are the smallest ServerCollector / DatabaseCollector: their
// query and row layout were lost with them, so each runs its named command through SqlCollectContext
// (CreateExtractorCommand), whose hidden SQL stays hidden; here that fails at run time and the
// collector's own error path runs.
using System;
using System.Data;
using Ellavan.SQLA.Common.LogUtils;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Writer;
using CancellationToken = Ellavan.Common.Sit.Cancellation.CancellationToken;

namespace Ellavan.SQLA.Sit.Collect
{
	// Extractors that are a collect job of the tree.
	internal sealed class DatabaseMasterExtractor : DatabaseLoader { }
	internal sealed class CredentialObjectExtractor : ServerCredentialsStore { }
	internal sealed class LoginExtractor : LoginReader { }
	internal sealed class ServerRoleExtractor : ServerRoleReader { }
	internal sealed class IndexExtractor : IndexLoader { }
	internal sealed class AssemblyExtractor : AssemblyReader { }
	internal sealed class SysobjectExtractor : SqlObjectLoader { }
	internal sealed class TableExtractor : TableSnapshotLoader { public TableExtractor() : base(null) { } } // Execute hands the writer in.
	internal sealed class TypeExtractor : SqlTypeReader { }
	internal sealed class DatabaseRoleExtractor : RoleStore { }
	internal sealed class CertificateExtractor : CertificateReader { }
	internal sealed class DatabasePermissionExtractor : DatabasePermissionReader { }
	internal sealed class ServiceBrokerExtractor : ServiceLoader { }

	/// <summary>An extractor with no job of its own: runs its named command and reads its rows.</summary>
	internal abstract class NamedCommandExtractor
	{
		public abstract SitObjectType TypeOfObject { get; }

		public bool ResolveObjectDetails { get; set; }

		// Nothing is kept from the rows (their layout was lost), so no object is ever resolved.
		public event EventHandler<SitEventArgs> ObjectResolved { add { } remove { } }

		public bool CanResolveObjectDetails()
		{
			return ResolveObjectDetails;
		}

		public void Complete()
		{
		}

		protected void Run(ISqlContext context, string database, CancellationToken cancellation, CollectLogger logger)
		{
			int rows = 0;
			using (IDbCommand command = context.CreateExtractorCommand(GetType().Name, database))
			using (IDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					cancellation.ThrowIfCancellationRequested();
					rows++;
				}
			}
			logger.TraceInformation(string.Format("{0} enumeration job done. Collected {1} objects", TypeOfObject, rows));
		}
	}

	internal abstract class NamedServerExtractor : NamedCommandExtractor, ServerCollector
	{
		public void Execute(ISqlContext context, PathFilter filter, CancellationToken cancellation, CollectLogger logger, ObjectModel.Server server, IServerWriter writer)
		{
			Run(context, null, cancellation, logger);
		}
	}

	internal abstract class NamedDatabaseExtractor : NamedCommandExtractor, DatabaseCollector
	{
		public void Execute(ISqlContext context, PathFilter filter, CancellationToken cancellation, CollectLogger logger, ObjectModel.Server server, ObjectModel.Database database, IDatabaseWriter writer)
		{
			Run(context, database.Name, cancellation, logger);
		}
	}

	internal sealed class ServerTriggerExtractor : NamedServerExtractor { public override SitObjectType TypeOfObject => SitObjectType.ServerTrigger; }
	internal sealed class BackupDeviceObjectExtractor : NamedServerExtractor { public override SitObjectType TypeOfObject => SitObjectType.BackupDevice; }
	internal sealed class LinkedServerObjectExtractor : NamedServerExtractor { public override SitObjectType TypeOfObject => SitObjectType.LinkedServer; }
	internal sealed class ProxyObjectExtractor : NamedServerExtractor { public override SitObjectType TypeOfObject => SitObjectType.Proxy; }
	internal sealed class OperatorObjectExtractor : NamedServerExtractor { public override SitObjectType TypeOfObject => SitObjectType.Operator; }
	internal sealed class JobExtractor : NamedServerExtractor { public override SitObjectType TypeOfObject => SitObjectType.Job; }
	internal sealed class ExternalLanguageExtractor : NamedServerExtractor { public override SitObjectType TypeOfObject => SitObjectType.ExternalLanguage; }

	internal sealed class FulltextCatalogExtractor : NamedDatabaseExtractor { public override SitObjectType TypeOfObject => SitObjectType.FulltextCatalog; }
	internal sealed class ConstraintExtractor : NamedDatabaseExtractor { public override SitObjectType TypeOfObject => SitObjectType.Constraint; }
	internal sealed class DdlExtractor : NamedDatabaseExtractor { public override SitObjectType TypeOfObject => SitObjectType.Ddl; }
	internal sealed class DmlExtractor : NamedDatabaseExtractor { public override SitObjectType TypeOfObject => SitObjectType.Dml; }
	internal sealed class FilegroupExtractor : NamedDatabaseExtractor { public override SitObjectType TypeOfObject => SitObjectType.Filegroup; }
	internal sealed class SequenceExtractor : NamedDatabaseExtractor { public override SitObjectType TypeOfObject => SitObjectType.Sequence; }
	internal sealed class FunctionExtractor : NamedDatabaseExtractor { public override SitObjectType TypeOfObject => SitObjectType.Function; }
	internal sealed class KeyExtractor : NamedDatabaseExtractor { public override SitObjectType TypeOfObject => SitObjectType.Key; }
	internal sealed class PartitionSchemeExtractor : NamedDatabaseExtractor { public override SitObjectType TypeOfObject => SitObjectType.PartitionScheme; }
	internal sealed class PartitionFunctionExtractor : NamedDatabaseExtractor { public override SitObjectType TypeOfObject => SitObjectType.PartitionFunction; }
	internal sealed class RuleExtractor : NamedDatabaseExtractor { public override SitObjectType TypeOfObject => SitObjectType.Rule; }
	internal sealed class SchemaExtractor : NamedDatabaseExtractor { public override SitObjectType TypeOfObject => SitObjectType.Schema; }
	internal sealed class StoredProcedureExtractor : NamedDatabaseExtractor { public override SitObjectType TypeOfObject => SitObjectType.StoredProcedure; }
	internal sealed class SignatureExtractor : NamedDatabaseExtractor { public override SitObjectType TypeOfObject => SitObjectType.Signature; }
	internal sealed class DatabaseAuditSpecificationExtractor : NamedDatabaseExtractor { public override SitObjectType TypeOfObject => SitObjectType.DatabaseAuditSpecification; }
	internal sealed class TriggerExtractor : NamedDatabaseExtractor { public override SitObjectType TypeOfObject => SitObjectType.Trigger; }
	internal sealed class UserExtractor : NamedDatabaseExtractor { public override SitObjectType TypeOfObject => SitObjectType.User; }
	internal sealed class UddtExtractor : NamedDatabaseExtractor { public override SitObjectType TypeOfObject => SitObjectType.Uddt; }
	internal sealed class ViewExtractor : NamedDatabaseExtractor { public override SitObjectType TypeOfObject => SitObjectType.View; }
	internal sealed class SynonymExtractor : NamedDatabaseExtractor { public override SitObjectType TypeOfObject => SitObjectType.Synonym; }
	internal sealed class XmlSchemaCollectionExtractor : NamedDatabaseExtractor { public override SitObjectType TypeOfObject => SitObjectType.XmlSchemaCollection; }
	internal sealed class DefaultExtractor : NamedDatabaseExtractor { public override SitObjectType TypeOfObject => SitObjectType.Default; }
	internal sealed class SecurityPolicyExtractor : NamedDatabaseExtractor { public override SitObjectType TypeOfObject => SitObjectType.SecurityPolicy; }
}
