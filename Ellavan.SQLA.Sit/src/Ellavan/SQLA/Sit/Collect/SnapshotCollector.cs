/*
 * Collects a snapshot of one SQL Server instance. It logs on with the configured credentials,
 * loads basic server data, then runs server-level extractors followed by per-database extractors,
 * all writing to the consumer's writers. Server extractors raise ObjectResolved events that fill
 * the database list and pass logins to a group-membership context. Database extractors pass users
 * to that same context, whose worker runs between StartWorker and StopWorker. ComposeServerObject
 * must run before any extractor list is built, because it sets the omit filters those lists
 * consult. A per-database failure becomes a collect error and does not stop the other databases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ellavan.Common.SitLib.Utils;
using Ellavan.SQLA.Common.Impersonation;
using Ellavan.SQLA.Common.Utils;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.Helpers;
using Ellavan.SQLA.Sit.Configuration;
using Ellavan.SQLA.Sit.Membership;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot;
using GroupMembersPagedAsyncLookup = Ellavan.SQLA.Sit.Membership.GroupMembersPagedAsyncLookup;
using LogHelper = Ellavan.SQLA.Common.LogUtils.LogHelper;
using CollectLogger = Ellavan.SQLA.Common.LogUtils.CollectLogger;
using CancellationToken = Ellavan.Common.Sit.Cancellation.CancellationToken;

namespace Ellavan.SQLA.Sit.Collect
{
	/// <summary>
	/// Built for one collect run: fields set during ExtractServerObjects (omit filters, resolver,
	/// error, haveValidDatabases) are shared by all later steps, including the database worker
	/// delegates.
	/// </summary>
	public class SnapshotCollector
	{
		private readonly CollectConfiguration configuration;

		private readonly ICollectConsumer consumer;

		private readonly ICollectStatus collectStatus;

		private readonly CancellationToken cancellationToken;

		/// <summary>
		/// Holds the first failure seen during Collect; Collect throws it after logging, so later
		/// exceptions do not replace it.
		/// </summary>
		private Exception error;

		/// <summary>
		/// Set to true by any worker that finishes a database whose name is not in
		/// systemDatabasesTimestampsNames; Collect fails the run when it stays false and no
		/// cancellation was requested.
		/// </summary>
		private bool haveValidDatabases;

		/// <summary>
		/// Path filter passed to every extractor; it is null while ServerDataLoader runs and is
		/// then built from OmitPaths entries whose mask matches the server name.
		/// </summary>
		private PathFilter objectResolver;

		/// <summary>
		/// Object types excluded by OmitTypes; both AddAcquisition overloads read it, so it must be
		/// assigned by ComposeServerObject before any extractor list is built, or Contains would
		/// throw on null.
		/// </summary>
		private HashSet<SitObjectType> omittedObjectTypes;

		private readonly string managedObject;

		private readonly string item;

		private readonly CollectLogger logger;

		public SnapshotCollector(CollectConfiguration configuration, ICollectConsumer consumer, ICollectStatus collectStatus, string mo, string item, CancellationToken cancellationToken)
		{
			this.configuration = configuration;
			this.consumer = consumer;
			this.collectStatus = collectStatus;
			this.managedObject = mo;
			this.item = item;
			this.cancellationToken = cancellationToken;
			// The logger is keyed by the managed object and item strings, which are also reused
			// for the membership and principal loggers.
			this.logger = LogHelper.GetCollectLogger(mo, item);
		}

		/// <summary>
		/// Names are compared with the default, case-sensitive string comparer, so only these exact
		/// spellings count as system databases.
		/// </summary>
		private static readonly HashSet<string> systemDatabasesTimestampsNames = new HashSet<string>
		{
			"master", "model", "msdb", "TempDB"
		};

		/// <summary>
		/// List order is execution order. Server triggers need SQL_2005 or later and external
		/// languages need SQL_2019 or later. The database and login extractors set
		/// ResolveObjectDetails, which is how databases and logins reach
		/// HandleServerAcquisitionData.
		/// </summary>
		private List<ServerCollector> GetServerAcquisitions(ObjectModel.Server server)
		{
			List<ServerCollector> acquisitions;
			var version = server.Version;
			if (version >= SQLVersions.SQL_2005)
			{
				acquisitions = new List<ServerCollector>();
				AddAcquisition(acquisitions, new ServerTriggerExtractor());
			}
			else
			{
				acquisitions = new List<ServerCollector>();
			}
			AddAcquisition(acquisitions, new DatabaseMasterExtractor { ResolveObjectDetails = true });
			AddAcquisition(acquisitions, new CredentialObjectExtractor());
			AddAcquisition(acquisitions, new BackupDeviceObjectExtractor());
			AddAcquisition(acquisitions, new LinkedServerObjectExtractor());
			AddAcquisition(acquisitions, new LoginExtractor { ResolveObjectDetails = true });
			AddAcquisition(acquisitions, new ServerRoleExtractor());
			AddAcquisition(acquisitions, new ProxyObjectExtractor());
			AddAcquisition(acquisitions, new OperatorObjectExtractor());
			AddAcquisition(acquisitions, new JobExtractor());
			if (version >= SQLVersions.SQL_2019)
			{
				AddAcquisition(acquisitions, new ExternalLanguageExtractor());
			}
			return acquisitions;
		}

		/// <summary>
		/// Builds a new extractor list for each database, so each worker thread gets its own
		/// instances. Sequences need SQL_2012 or later, assemblies need SQL_2005 or later, and
		/// security policies need SQL_2016 or later.
		/// </summary>
		private List<DatabaseCollector> GetDatabaseAcquisitions(ObjectModel.Server server, ObjectModel.Database database)
		{
			var acquisitions = new List<DatabaseCollector>();
			var version = server.Version;
			AddAcquisition(acquisitions, new FulltextCatalogExtractor());
			AddAcquisition(acquisitions, new ConstraintExtractor());
			AddAcquisition(acquisitions, new DdlExtractor());
			AddAcquisition(acquisitions, new DmlExtractor());
			AddAcquisition(acquisitions, new FilegroupExtractor());
			if (version >= SQLVersions.SQL_2012)
			{
				AddAcquisition(acquisitions, new SequenceExtractor());
			}
			AddAcquisition(acquisitions, new FunctionExtractor());
			AddAcquisition(acquisitions, new IndexExtractor());
			AddAcquisition(acquisitions, new KeyExtractor());
			AddAcquisition(acquisitions, new PartitionSchemeExtractor());
			AddAcquisition(acquisitions, new PartitionFunctionExtractor());
			AddAcquisition(acquisitions, new RuleExtractor());
			AddAcquisition(acquisitions, new SchemaExtractor());
			if (version >= SQLVersions.SQL_2005)
			{
				AddAcquisition(acquisitions, new AssemblyExtractor());
			}
			AddAcquisition(acquisitions, new StoredProcedureExtractor());
			AddAcquisition(acquisitions, new SignatureExtractor());
			AddAcquisition(acquisitions, new SysobjectExtractor());
			AddAcquisition(acquisitions, new DatabaseAuditSpecificationExtractor());
			AddAcquisition(acquisitions, new TableExtractor());
			AddAcquisition(acquisitions, new TriggerExtractor());
			AddAcquisition(acquisitions, new UserExtractor { ResolveObjectDetails = true });
			AddAcquisition(acquisitions, new TypeExtractor());
			AddAcquisition(acquisitions, new UddtExtractor());
			AddAcquisition(acquisitions, new ViewExtractor());
			AddAcquisition(acquisitions, new DatabaseRoleExtractor());
			AddAcquisition(acquisitions, new SynonymExtractor());
			AddAcquisition(acquisitions, new CertificateExtractor());
			AddAcquisition(acquisitions, new XmlSchemaCollectionExtractor());
			AddAcquisition(acquisitions, new DefaultExtractor());
			AddAcquisition(acquisitions, new DatabasePermissionExtractor());
			AddAcquisition(acquisitions, new ServiceBrokerExtractor());
			if (version >= SQLVersions.SQL_2016)
			{
				AddAcquisition(acquisitions, new SecurityPolicyExtractor());
			}
			return acquisitions;
		}

		/// <summary>
		/// Drops an extractor whose TypeOfObject is listed in omittedObjectTypes, so omitted types
		/// are never queried at all.
		/// </summary>
		private void AddAcquisition(List<ServerCollector> list, ServerCollector item)
		{
			bool isOmitted = omittedObjectTypes.Contains(item.TypeOfObject);
			if (!isOmitted)
			{
				list.Add(item);
			}
		}

		private void AddAcquisition(List<DatabaseCollector> list, DatabaseCollector item)
		{
			bool isOmitted = this.omittedObjectTypes.Contains(item.TypeOfObject);
			if (!isOmitted)
			{
				list.Add(item);
			}
		}

		/// <summary>
		/// Cancellation is logged and rethrown as is. Any other exception is kept only if no error
		/// was already recorded. Failing to find a usable database also counts as an error, but
		/// only when the run was not cancelled.
		/// </summary>
		public void Collect()
		{
			try
			{
				this.ExtractServerObjects();
				if (!this.haveValidDatabases && !cancellationToken.IsCancellationRequested)
				{
					this.error = new Exception("No available database has been found. Cannot continue.");
				}
			}
			catch (OperationCanceledException)
			{
				logger.TraceInformation(Resources.ForcedStop);
				throw;
			}
			catch (Exception e)
			{
				if (this.error == null)
				{
					this.error = e;
				}
				logger.TraceError(string.Format(Resources.ErrorExtractingTemplateMessage, e));
			}
			if (this.error != null)
			{
				throw this.error;
			}
		}

		private void ExtractServerObjects()
		{
			string server = configuration.ConnectInfo.Server;
			logger.TraceInformation(Resources.MountingDatabase + server);
			// The logon token is disposed only after the pool, validator and membership context
			// that use it are gone, because of the nested using blocks.
			using (var token = new LogonTokenProvider(configuration.ConnectInfo.UserName, configuration.ConnectInfo.Password).CreateToken())
			{
				var factory = CreateConnectionFactory(token);
				EnsureIsAdminRole(server, factory);
				// The pool allows up to 20 connections to the server, and all extractors on all
				// database threads share it through acquisitionJob.
				using (var pool = new MultiThreadSqlConnectionPool(server, 20, factory))
				{
					var acquisitionJob = new SqlCollectContext(pool, configuration.ConnectInfo, cancellationToken);
					// This must precede both extractor lists, because it assigns objectResolver
					// and omittedObjectTypes.
					var serverObject = ComposeServerObject(server, acquisitionJob);
					var machineName = ResolveMachineName(server, serverObject, token);
					using (var validator = CreateGroupMembersValidator(machineName, token))
					{
						var server_details = ResolveObjects(validator);
						server_details.StartWorker();
						var databases = new List<ObjectModel.Database>();
						// Server extractors run first because their ObjectResolved events fill the
						// databases list that the next step consumes.
						ExecuteServerAcquisitionJobs(serverObject, acquisitionJob, databases, server_details);
						ExecuteDatabasesAcquisitionJobs(serverObject, acquisitionJob, databases, server_details);
						server_details.StopWorker();
					}
				}
			}
			logger.TraceInformation(Resources.ServerUnmounted + server);
		}

		/// <summary>
		/// A ThreadsCount of zero or less is treated as 1. Example: with 4 threads and 10
		/// databases, the first pass starts 4 jobs. When one of them completes, the next pass
		/// starts min(4-3, 6) = 1, keeping at most 4 jobs running.
		/// </summary>
		private void ExecuteDatabasesAcquisitionJobs(ObjectModel.Server server, SqlCollectContext acquisitionJob, List<ObjectModel.Database> databases, CollectContext server_details)
		{
			int threadCont = configuration.SitConfiguration.ThreadsCount;
			if (threadCont <= 0)
			{
				threadCont = 1;
			}

			logger.TraceInformation($"Server details multithreaded collection (threads: {threadCont}, databases: {databases.Count})");
			if (databases.Count == 0)
			{
				logger.TraceInformation("No databases to be analyzed");
				return;
			}

			// Databases marked IsInvalid are left out of the queue.
			var validDatabases = new Queue<ObjectModel.Database>(databases.Where(it => !it.IsInvalid));
			var jobs = new List<IAsyncResult>();
			var extract = new Action<ObjectModel.Database>(db => { this.ExtractNextDatabase(server, db, acquisitionJob, server_details); });
			do
			{
				// Tops the running set back up to threadCont, limited by how many databases are
				// still queued.
				int filler = Math.Min(threadCont - jobs.Count, validDatabases.Count);
				for (int i = 0; i < filler; i++)
				{
					var database = validDatabases.Dequeue();
					var job = extract.BeginInvoke(database, null, null);
					jobs.Add(job);
				}
				// Slot 0 holds the cancellation handle, so WaitAny returning 0 means cancellation,
				// and i+1 maps back to jobs[i].
				var handles = new WaitHandle[jobs.Count + 1];
				handles[0] = this.cancellationToken.WaitHandle;
				for (int i = 0; i < jobs.Count; i++)
				{
					handles[i + 1] = jobs[i].AsyncWaitHandle;
				}
				int index = WaitHandle.WaitAny(handles);
				// On cancellation the loop calls EndInvoke on jobs still running before it exits.
				// Those jobs observe the same token inside ExtractNextDatabase.
				if (index == 0)
				{
					foreach (var running in jobs)
					{
						extract.EndInvoke(running);
					}
					break;
				}
				// Several jobs can finish before WaitAny returns, so every completed job is ended
				// and removed, not only the signalled one.
				IAsyncResult[] doneJobs = jobs.Where(it => it.IsCompleted).ToArray();
				foreach (var job in doneJobs)
				{
					extract.EndInvoke(job);
					jobs.Remove(job);
				}
			} while (validDatabases.Count > 0 || jobs.Count > 0);

			logger.TraceInformation($"multithreaded collection canceled {cancellationToken.IsCancellationRequested}");
		}

		/// <summary>
		/// Catches every exception so EndInvoke never rethrows from a worker. A cancelled database
		/// is only logged, and any other failure becomes a collect error naming the database.
		/// </summary>
		private void ExtractNextDatabase(ObjectModel.Server server, ObjectModel.Database database, SqlCollectContext acquisitionJob, CollectContext databaseAcquisitionJob)
		{
			try
			{
				logger.TraceInformation("Analyzing Database: " + database.Name);
				var jobs = this.GetDatabaseAcquisitions(server, database);
				this.ExtractDatabaseObjects(server, database, acquisitionJob, jobs, databaseAcquisitionJob);
				// Only a non-system database that finished without an exception sets the flag, so
				// a server with only master, model, msdb and TempDB fails the run.
				if (!systemDatabasesTimestampsNames.Contains(database.Name))
				{
					this.haveValidDatabases = true;
				}
				logger.TraceInformation("Analyzing has been finished for: " + database.Name);
			}
			catch (OperationCanceledException)
			{
				logger.TraceInformation("Analyzing was canceled for: " + database.Name);
			}
			catch (Exception e)
			{
				logger.TraceError(string.Format(Resources.ErrExtractingTemplateMessage, database.Name, e));
				collectStatus.AddCollectError(string.Format(Resources.FailedExtractDbErrorInitLabel, database.Name, e.Message));
			}
		}

		private ConnectionFactory CreateConnectionFactory(IImpersonationToken token)
		{
			var p = configuration.ConnectInfo;
			// The factory maps the configured server name to the logon token.
			var factory = new ConnectionFactory(new Dictionary<string, IImpersonationToken>{{ p.Server, token } });
			return factory;
		}

		private void EnsureIsAdminRole(string server, ConnectionFactory factory)
		{
			if (!ServerInfoHelper.IsUserInAdminRole(server, factory))
			{
				// A user outside the admin role only produces a warning; collection still goes
				// ahead.
				this.collectStatus.AddCollectWarning(string.Format(Resources.UserNotInAdminRoleWarning, this.configuration.ConnectInfo.UserName));
			}
		}

		private ObjectModel.Server ComposeServerObject(string serverName, ISqlContext acquisitionJob)
		{
			var serverObject = new ObjectModel.Server();
			// Cleared before loading so ServerDataLoader runs with a null filter, as its call also
			// passes.
			this.objectResolver = null;
			var resolver = new ServerDataLoader();
			resolver.Execute(acquisitionJob, null, this.cancellationToken, this.logger, serverObject, this.consumer.GetServerWriter());
			resolver.Complete();
			this.logger.TraceInformation(string.Format(Resources.ServerDetected, serverName, serverObject.Version));

			this.objectResolver = CreateGroupMemberResolver(serverObject.Name);
			this.omittedObjectTypes = CreateOmittedTypes(serverObject.Name, this.configuration.SitConfiguration.OmitTypes);
			return serverObject;
		}

		/// <summary>
		/// Each OmitPaths entry has the form mask, delimiter, members. Entries without a delimiter,
		/// or with the delimiter as the last character, are skipped. For a matching mask, the text
		/// after the first delimiter is added to the omit list.
		/// </summary>
		private PathFilter CreateGroupMemberResolver(string machineName)
		{
			var omittedGroupMembersList = new List<string>();
			foreach (string item in this.configuration.SitConfiguration.OmitPaths.Where(it => !string.IsNullOrEmpty(it)).ToList())
			{
				int position = item.IndexOf(ServerFileHelper.PathDelimiter);
				if (position != -1 && position != item.Length - 1)
				{
					var masks = item.Substring(0, position);
					if (AD_Utils.IsInWildcards(AD_Utils.UnescapeString(machineName), masks))
					{
						string omittedGroupMembers = item.Substring(position + 1);
						omittedGroupMembersList.Add(omittedGroupMembers);
						this.logger.TraceInformation(Resources.OmittedGroupMemberInOmitList + machineName + ". " + omittedGroupMembers);
					}
				}
			}
			return new OmitPathList(omittedGroupMembersList);
		}

		/// <summary>
		/// Uses the same mask-and-delimiter format as OmitPaths, but the part after the delimiter
		/// must parse as a SitObjectType name through Enum.TryParse. Entries that fail to parse are
		/// ignored, and a type listed twice is added and logged once.
		/// </summary>
		private HashSet<SitObjectType> CreateOmittedTypes(string machineName, List<string> omitList)
		{
			var omittedTypes = new HashSet<SitObjectType>();
			foreach (string item in omitList.Where(it => !string.IsNullOrEmpty(it)))
			{
				int position = item.IndexOf(ServerFileHelper.PathDelimiter);
				if (position != -1 && position != item.Length - 1)
				{
					string masks = item.Substring(0, position);
					var objectTypeStr = item.Substring(position + 1);
					SitObjectType objectType;
					if (AD_Utils.IsInWildcards(AD_Utils.UnescapeString(machineName), masks) && Enum.TryParse(objectTypeStr, out objectType) && !omittedTypes.Contains(objectType))
					{
						omittedTypes.Add(objectType);
						this.logger.TraceInformation(string.Format(Resources.OmittedObjectTypeInOmitList, objectType));
					}
				}
			}
			return omittedTypes;
		}

		private void ExecuteServerAcquisitionJobs(ObjectModel.Server server, ISqlContext acquisitionJob, List<ObjectModel.Database> databases, CollectContext server_details)
		{
			this.logger.TraceInformation("Server Mounted: " + server.Name);
			var jobs = this.GetServerAcquisitions(server);
			ExecuteServerAcquisitionJobs(server, jobs, databases, acquisitionJob, server_details);
			this.logger.TraceInformation("Server Unmounted: " + server.Name);
		}

		private void ExecuteServerAcquisitionJobs(ObjectModel.Server server, List<ServerCollector> jobs, List<ObjectModel.Database> databases, ISqlContext acquisitionJob, CollectContext server_details)
		{
			// The handler is attached after Execute and before Complete, and detached in finally.
			// So only ObjectResolved events raised by Complete reach it, and a failing job leaves
			// no subscription behind.
			var ho = new EventHandler<SitEventArgs>((o, ov) => HandleServerAcquisitionData(o, ov, databases, server_details));

			foreach (var job in jobs)
			{
				// Cancellation is checked before each extractor, not inside it, so a running
				// extractor finishes unless it watches the token itself.
				this.cancellationToken.ThrowIfCancellationRequested();
				try
				{
					job.Execute(acquisitionJob, this.objectResolver, this.cancellationToken, this.logger, server, this.consumer.GetServerWriter());
					if (job.CanResolveObjectDetails())
					{
						job.ObjectResolved += ho;
					}

					job.Complete();
				}
				finally
				{
					if (job.CanResolveObjectDetails())
					{
						job.ObjectResolved -= ho;
					}
				}
			}
		}

		/// <summary>
		/// Invalid databases are reported as collect errors with no snapshot and are not added to
		/// the list. Logins are passed to the membership context.
		/// </summary>
		private void HandleServerAcquisitionData(object sender, SitEventArgs args, List<ObjectModel.Database> databases, CollectContext server_details)
		{
			var sitObject = args.SitObject;
			if (sitObject is ObjectModel.Database database)
			{
				if (database.IsInvalid)
				{
					this.collectStatus.AddCollectError(string.Format(Resources.FailedExtractDbErrorInitLabel, database.Name, ". No object snapshot generated"));
				}
				else
				{
					databases.Add(database);
				}
			}
			if (sitObject is ObjectModel.Login login)
			{
				server_details.AddLogin(login);
			}
		}

		private void ExtractDatabaseObjects(ObjectModel.Server server, ObjectModel.Database database, ISqlContext acquisitionJob, List<DatabaseCollector> jobs, CollectContext server_details)
		{
			var ho = new EventHandler<SitEventArgs>((o, ov) => HandleDatabaseAcquisitionData(o, ov, server_details));
			foreach (var job in jobs)
			{
				this.cancellationToken.ThrowIfCancellationRequested();
				try
				{
					// Each database writes through its own writer, chosen by the database's
					// MajorId.
					job.Execute(acquisitionJob, this.objectResolver, this.cancellationToken, this.logger, server, database, this.consumer.GetDatabaseWriter(database.MajorId));
					if (job.CanResolveObjectDetails())
					{
						job.ObjectResolved += ho;
					}
					job.Complete();
				}
				finally
				{
					if (job.CanResolveObjectDetails())
					{
						job.ObjectResolved -= ho;
					}
				}
			}
		}
		/// <summary>
		/// Only users are forwarded; other resolved database objects are ignored here.
		/// </summary>
		private void HandleDatabaseAcquisitionData(object sender, SitEventArgs args, CollectContext databaseAcquisitionDataDetails)
		{
			var sitObject = args.SitObject;
			if (sitObject is ObjectModel.User)
			{
				databaseAcquisitionDataDetails.AddUser((ObjectModel.User) sitObject);
			}
		}

		/// <summary>
		/// Every lookup action runs inside an impersonation context for the logon token; the
		/// returned lookup is disposed by the using block in ExtractServerObjects.
		/// </summary>
		private IGroupMembersPagedAsyncLookup CreateGroupMembersValidator(string machineName, IImpersonationToken impersonationToken)
		{
			var logger = LogHelper.GetMembershipLogger(this.managedObject, this.item);
			Action<Action> runAs = action =>
			{
				using (new ImpersonationContext(impersonationToken))
				{
					action();
				}
			};
			return new GroupMembersPagedAsyncLookup(machineName, runAs, logger);
		}

		private string ResolveMachineName(string machineName, ObjectModel.Server server, IImpersonationToken impersonationToken)
		{
			// Keeps only the host part of an instance name; for example, "HOST\INST" becomes
			// "HOST", and a name without a backslash is used whole.
			string computerName = machineName.Split('\\')[0];
			string resolved;
			try
			{
				Action<Action> ra = action =>
					{
						using (new ImpersonationContext(impersonationToken))
						{
							action();
						}
					};

				WinServerValidator.Validate(computerName, ra);
				resolved = computerName;
			}
			catch (Exception e)
			{
				this.logger.TraceWarning(string.Format(Resources.ValidatingComputeNameWarning, computerName, e));
				// If validating the host name throws for any reason, the machine name reported by
				// the server itself is used instead, and a warning is logged.
				resolved = server.MachineName;
			}
			this.logger.TraceInformation($"Server machine-name resolved: {resolved}");
			return resolved;
		}

		private CollectContext ResolveObjects(IGroupMembersPagedAsyncLookup asyncLookupProvider)
		{
			// The membership context is returned as the CollectContext that collects logins and
			// users; it observes the same cancellation token as the collector.
			var serverDetails = new GroupMembershipSync(
				asyncLookupProvider,
				configuration.MembershipConfiguration,
				consumer,
				LogHelper.GetPrincipalLogger(managedObject, item),
				cancellationToken);

			return serverDetails;
		}
	}
}
