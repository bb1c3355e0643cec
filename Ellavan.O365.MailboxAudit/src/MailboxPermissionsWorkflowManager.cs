/*
 * Builds a workflow that takes an Exchange Online permissions snapshot and then applies snapshot
 * retention. Snapshot creation opens a pool of PowerShell connections. It first collects group
 * objects into the group-objects store using parallel tasks. It then reads mailboxes and those
 * group objects back to collect send-as, on-behalf, security-descriptor, folder and membership
 * data into an ExchangeOnlineSnapshot. Each collection step catches its own exceptions, traces
 * them and logs a failed service record, so later steps still run. The final Complete or Failed
 * state is written to the snapshot metadata. All steps share the settings and path managers built
 * in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.ExchangeServer;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApiHelper;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.NationalClouds;
using Ellavan.Common.Powershell;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.ConfigurationDataModel;
using Ellavan.O365.AzureAd.Lists;
using Ellavan.O365.AzureAd.MsGraph;
using Ellavan.O365.ExchangeOnline;
using Ellavan.O365.ExchangeOnline.Settings;
using Ellavan.O365.ExchangeOnline.StateInTime;
using Ellavan.O365.MailboxAudit.Parsers;
using Ellavan.O365.MailboxAudit.Resources;
using Ellavan.O365.MailboxAudit.SecurityDescriptor;
using Ellavan.O365.MailboxAudit.Sid;
using Ellavan.O365.MailboxAuditLog;
using Ellavan.O365.MailboxPermissions;
using Ellavan.O365.MailboxPermissions.Snapshot;
using AggregateException = Ellavan.Common.Services.AggregateException;
using RepositoryPathManager = Ellavan.O365.ExchangeOnline.RepositoryPathManager;

namespace Ellavan.O365.MailboxAudit
{
	public partial class MailboxPermissionsWorkflowManager
	{
		private readonly NombaOnlineSettings _nombaSettings;
		private readonly ILogger _logger;
		private readonly RepositoryPathManager _repositoryPathManager;
		private readonly PermissionsSnapshotPathManager _permissionsSnapshotPathManager;
		private readonly PermissionCollectionSettings _collectorSettings;
		private readonly MailFoldersCollectionSettings _mailFoldersSettings;
		private readonly int _connectionsCount;

		/// <summary>
		/// startTime fixes the snapshot folder under the mailbox-permissions item path.
		/// connectionsCount sizes the PowerShell connection pool opened for each snapshot run.
		/// </summary>
		public MailboxPermissionsWorkflowManager( NombaOnlineSettings nombaSettings, ILogger logger, DateTime startTime, int connectionsCount)
		{
			this._nombaSettings = nombaSettings;
			this._logger = logger;

			this._repositoryPathManager =  new RepositoryPathManager(
				_nombaSettings.ScopeSettings.Id,
				_nombaSettings.CommonSettings.AuditArchive.ShortTermArchivePath);

			_permissionsSnapshotPathManager = new PermissionsSnapshotPathManager(_repositoryPathManager.GetMailboxPermissionsItemPath(), startTime);

			// The collector settings loaded here gate nearly every later step: which permission
			// kinds are collected, batch and buffer sizes, and the retention days.
			new PermissionCollectionSettingsManager(_repositoryPathManager.GetMailboxPermissionsPath()).TryLoad(out _collectorSettings);

			_mailFoldersSettings = MailFoldersCollectionSettingsManager.GetSettings(nombaSettings.CommonSettings.AuditArchive.ShortTermArchivePath);

			_connectionsCount = connectionsCount;
		}

		/// <summary>
		/// Adds two work items: snapshot creation first, then retention of older snapshots based on
		/// PermissionSnapshotsRetentionDays.
		/// </summary>
		public IWorkflow CreateWorkflow()
		{
			var workflow = new Workflow( true ); // 030's Workflow runs its items in turn
			workflow.AddWorkItem( new ActionWorkItem( CreatePermissionsSnapshot ) );

			var retentionWorkItem = new RetentionWorkItem( _permissionsSnapshotPathManager, _collectorSettings.PermissionSnapshotsRetentionDays );
			workflow.AddWorkItem( retentionWorkItem );
			return workflow;
		}

		/// <summary>
		/// Runs up to three permission passes over the same mailbox sequence. Send-as and on-behalf
		/// passes run only when their settings flags are on. The security-descriptor pass always
		/// runs. Each pass has its own try block, so a failure in one kind is logged and the next
		/// kind is still attempted. Example: with both flags off, only the security-descriptor pass
		/// runs.
		/// </summary>
		private void CollectPermissions(MailboxPermissionsCollector permissionsCollector, IEnumerable<PSMailbox> mailboxes, bool useSingleSendAsQueryGetter)
		{
			if (_collectorSettings.CollectSendAsPermissions)
			{
				try
				{
					permissionsCollector.CollectSendAsPermissions(mailboxes, _collectorSettings.MailboxReadingBufferSize, _collectorSettings.MailboxPermissionsBatchSize, useSingleSendAsQueryGetter);
				}
				catch (AggregateException e)
				{
					AggregateExceptionHandler(e);
				}
				catch (Exception e)
				{
					ExceptionHandler(e);
				}

				mailboxes.GetEnumerator().Reset();
			}

			if (_collectorSettings.CollectBehalfPermissions)
			{
				try
				{
					permissionsCollector.CollectBehalfPermissions(mailboxes, _collectorSettings.MailboxReadingBufferSize, _collectorSettings.MailboxPermissionsBatchSize);
				}
				catch (AggregateException e)
				{
					AggregateExceptionHandler(e);
				}
				catch (Exception e)
				{
					ExceptionHandler(e);
				}

				mailboxes.GetEnumerator().Reset();
			}

			try
			{
				permissionsCollector.CollectSecurityDescriptorPermissions(mailboxes, _collectorSettings.MailboxReadingBufferSize, _collectorSettings.MailboxPermissionsBatchSize);
			}
			catch (AggregateException e)
			{
				AggregateExceptionHandler(e);
			}
			catch (Exception e)
			{
				ExceptionHandler(e);
			}
		}

		/// <summary>
		/// The group overload must run before the permissions overload, because it writes and
		/// commits the group objects that the permissions overload reads back. On any exception the
		/// state is set to Failed and the exception is rethrown to the workflow. The pool is
		/// disposed in both cases.
		/// </summary>
		private void CreatePermissionsSnapshot()
		{
			using( var pool = PowershellConnectionPool.Create(CreatePsConnection, _connectionsCount) )
			{
				try
				{
					CreatePermissionsSnapshot(_nombaSettings, pool);
					CreatePermissionsSnapshot(pool);
					SetSnapshotState(SnapshotState.Complete);
				}
				catch
				{
					SetSnapshotState(SnapshotState.Failed);
					throw;
				}
			}
		}

		/// <summary>
		/// Loads existing metadata or starts a new one, then overwrites only the state. Errors are
		/// traced as warnings and not thrown, so a failed metadata write never replaces the outcome
		/// or exception of the snapshot run.
		/// </summary>
		private void SetSnapshotState(SnapshotState state)
		{
			try
			{
				var metadataManager = new SnapshotMetadataManager(_permissionsSnapshotPathManager.GetSnapshotMetadataPath());
				if (!metadataManager.TryLoad(out var snapshotMetadata))
				{
					snapshotMetadata = new SnapshotMetadata();
				}

				snapshotMetadata.State = state;
				metadataManager.Save(snapshotMetadata);
			}
			catch (Exception e)
			{
				Trace.TraceWarning("Error during snapshot state saving {0}", e);
			}
		}

		/// <summary>
		/// Collects everything except group objects into one snapshot. Step failures are logged and
		/// skipped. Only errors outside those inner blocks reach the outer catch and are rethrown.
		/// </summary>
		private void CreatePermissionsSnapshot(IPowershellConnectionPool powershellPool)
		{
			try
			{
				IGraphApiConnection graphApiConnection;

				Trace.TraceInformation( "Starting collecting permissions" );
				// For non-EWS credentials an authenticated Graph client is built from the scope
				// settings. For EWS credentials, a connection using application permissions is
				// created instead.
				if (_nombaSettings.ScopeSettings.CredentialsType != CredentialsType.EWS)
				{
					var apiEndpointConfig = ApiEndpointConfigFactory.Create(
						_nombaSettings.CommonSettings.AuditArchive.ShortTermArchivePath,
						_nombaSettings.ScopeSettings.Id);

					graphApiConnection = new MsGraphApiConnection( AzureAd.AzureAdHelper.AuthenticatedClientManager.CreateAuthenticatedClient(
							_nombaSettings.ScopeSettings,
							GraphApiConnectionSettings.Default(),
							apiEndpointConfig, null ),
						apiEndpointConfig );
				}
				else
				{
					graphApiConnection = CreateWebAppPermissionConnectionCreator();
				}
					
				var settings = new MailboxPermissionsCollectorSettings( _collectorSettings.GetSecurityPrincipalBatchSize, _collectorSettings.GetRecipientBatchSize, _collectorSettings.PermissionsCollectorCachesSize );


				using( var snapshot = new ExchangeOnlineSnapshot( _permissionsSnapshotPathManager ) )
				{
					// Stays false unless both send-as flags are on and CollectSendAs reports
					// success. The value then decides which send-as getter every later send-as
					// pass uses.
					var useSingleSendAsQueryGetter = false;
					if (_collectorSettings.CollectSendAsPermissions)
					{
						if (_collectorSettings.TryGetSendAsBySingleQuery)
						{
							var sendAsCollector = new SendAsCollector( snapshot, powershellPool );
							useSingleSendAsQueryGetter = sendAsCollector.CollectSendAs();
						}
					}
					using( var collector = new MailboxPermissionsCollector( snapshot, powershellPool, settings ) )
					{
						collector.CollectWellKnown();

						try
						{
							// GetDistributionGroups is a lazy iterator. Its members and owners are
							// produced only while this call enumerates them, and each unified
							// group is appended to UnifiedGroupMembership at that point. If
							// enumeration stops early, later groups are neither resolved nor
							// appended. The 1000 is passed through as a fixed batch value.
							collector.ResolveUsersExternalObjectIds(GetDistributionGroups(graphApiConnection, snapshot.UnifiedGroupMembership), 1000, _collectorSettings.UsersBatchSize);
						}
						catch (AggregateException e)
						{
							AggregateExceptionHandler(e);
						}
						catch (Exception e)
						{
							ExceptionHandler(e);
						}

						// Mailboxes are processed first, then the group objects committed by the
						// group overload. Each pass uses a fresh reader that is disposed right
						// after it.
						using( var mailboxReader = MailboxStorageFactory.CreateCollectionReader( _permissionsSnapshotPathManager.GetMailboxResultPath() ) )
							CollectPermissions( collector, new CollectionReaderEnumerable<PSMailbox>( mailboxReader ), useSingleSendAsQueryGetter );

						using( var mailboxReader = MailboxStorageFactory.CreateCollectionReader( _permissionsSnapshotPathManager.GetGroupObjectsPath() ) )
							CollectPermissions( collector, new CollectionReaderEnumerable<PSMailbox>( mailboxReader ), useSingleSendAsQueryGetter );

						if (_collectorSettings.CollectSendAsPermissions)
						{
							Trace.TraceInformation("Start processing mail enabled security group send-as permissions");

							try
							{
								// Send-as permissions of the unified groups already held in the
								// snapshot are collected, using their mailbox info rather than a
								// stored reader.
								var data = snapshot.UnifiedGroups.Select(e => e.Mailbox.Info);
								collector.CollectSendAsPermissions(data, _collectorSettings.MailboxReadingBufferSize, _collectorSettings.MailboxPermissionsBatchSize, useSingleSendAsQueryGetter);

							}
							catch (AggregateException e)
							{
								AggregateExceptionHandler(e);
							}
							catch (Exception e)
							{
								ExceptionHandler(e);
							}

							Trace.TraceInformation("Finish processing mail enabled security group send-as permissions");
						}

						if (_collectorSettings.CollectFoldersPermissions)
						{
							Trace.TraceInformation("Start processing mail folders permissions.");

							try
							{
								// Folder collection drives GetMailbox lazily. Folders are written
								// to the mail-folder store as they are consumed, and that store is
								// committed only if the whole sequence is read.
								collector.CollectFoldersPermissions(GetMailbox(graphApiConnection), _collectorSettings.MailFolderCollectingBufferSize, _collectorSettings.MailFolderPermissionsBatchSize);
							}
							catch (AggregateException e)
							{
								AggregateExceptionHandler(e);
							}
							catch (Exception e)
							{
								ExceptionHandler(e);
							}

							Trace.TraceInformation("Finish processing mail folders permissions.");
						}
					}

					// Membership runs after the first collector is disposed. Its failures are
					// logged like the other steps and do not abort the snapshot.
					try
					{
						Trace.TraceInformation("Start processing membership");
						var groupGuidsToGroups = new Dictionary<Guid, SecurityPrincipal>();
						// The callback keeps the first subject seen for each Guid, so later
						// duplicates are ignored.
						var membershipCollector = new MailboxMembershipCollector( powershellPool, graphApiConnection, snapshot, subject =>
						{
							if( !groupGuidsToGroups.ContainsKey( subject.Guid ) )
								groupGuidsToGroups.Add( subject.Guid, subject );
						} );
						// Null groups from the membership collector are skipped. Each other group
						// is appended to the membership snapshot.
						membershipCollector.CollectMembership( snapshot.GroupSubjects, group =>
						{
							if( group is null )
								return;
							snapshot.MembershipSnapshot.TryAppend( new SecurityGroup( group ) );
						}, _collectorSettings.ReadingBufferSizeForPsMembership, _collectorSettings.ProcessingSizeForPsMembership );


						// Only subjects unknown to the snapshot are resolved. Any Guid found among
						// mailbox external ids, security principals or unmapped principals is
						// dropped. Example: a group already stored as a mailbox is not resolved
						// again.
						var groupsForResolving = groupGuidsToGroups.Values
							.Where(x => !snapshot.Mailboxes.ContainsExternalId(x.Guid) && !snapshot.SecurityPrincipals.ContainsByExternalId(x.Guid) && !snapshot.UnmappedPrincipals.ContainsById(x.Guid))
							.ToList();

						if (groupsForResolving.Any())
						{
							// A separate collector is created only when something remains to
							// resolve. It uses the same batch arguments as the first resolution.
							using (var mailboxCollector = new MailboxPermissionsCollector(snapshot, powershellPool, settings))
							{
								mailboxCollector.ResolveUsersExternalObjectIds(groupsForResolving, 1000, _collectorSettings.UsersBatchSize);
							}
						}
						Trace.TraceInformation("Finish processing membership");
					}
					catch (AggregateException e)
					{
						AggregateExceptionHandler(e);
					}
					catch (Exception e)
					{
						ExceptionHandler(e);
					}
				}

				Trace.TraceInformation( "All permissions have been successfully collected and saved" );
			}
			catch (Exception e)
			{
				// Logs the error as a failed record and rethrows, so the caller marks the snapshot
				// Failed.
				Trace.TraceInformation($"Collecting error: {e.ToString()}");
				ExceptionHandler(e);
				throw;
			}
		}

		/// <summary>
		/// Joins the message of each inner exception, each followed by a newline. Example: inner
		/// messages "A" and "B" give "A", newline, "B", newline. The full aggregate is traced, and
		/// only the joined messages go to the log record.
		/// </summary>
		private void AggregateExceptionHandler( AggregateException exception)
		{
			string errors = string.Empty;
			var innerException = default(Exception);
			foreach ( var ex in exception.InnerExceptions)
			{
				innerException = ex;
				errors += innerException.Message + Environment.NewLine;
			}

			Trace.TraceError( "Collecting error {0}", exception );
			ExceptionHandler(errors);
		}

		/// <summary>
		/// Traces the full exception but logs only its message.
		/// </summary>
		private void ExceptionHandler( Exception exception )
		{
			Trace.TraceError("Collecting error {0}", exception);
			ExceptionHandler(exception.Message);
		}

		/// <summary>
		/// Every handled error becomes a Failed service record for this scope. The text is built by
		/// formatting the general permissions error resource with the error text.
		/// </summary>
		private void ExceptionHandler( string errors)
		{
			_logger.LogRecord(new ServiceRecord(
				string.Format(Resources.Resources.PermissionsGeneralError, errors),
				_nombaSettings.ScopeSettings.Name,
				Status.Failed,
				O365.ExchangeOnlineResources.CollectorResources.EventSource));
		}

		/// <summary>
		/// Builds a Graph connection with application permissions. The application password age
		/// comes from ApplicationPasswordAge in days. The connection cache file is stored under the
		/// repository path.
		/// </summary>
		private IGraphApiConnection CreateWebAppPermissionConnectionCreator()
		{
			Trace.TraceInformation("Creating graph connection with application permissions");
			var appCreator = new WebAppPermissionConnectionFactory(
				TimeSpan.FromDays( _collectorSettings.ApplicationPasswordAge ),
				new MsGraphApiConnectionFactory(),
				PermissionGraphSettingsManager.GetSettings(_nombaSettings.CommonSettings.AuditArchive.ShortTermArchivePath)
			);

			var apiEndpointConfig = ApiEndpointConfigFactory.Create(
				_nombaSettings.CommonSettings.AuditArchive.ShortTermArchivePath,
				_nombaSettings.ScopeSettings.Id);

			var creator = appCreator.CreateMsGraphApiConnection(
				_nombaSettings.ScopeSettings, apiEndpointConfig,
				_repositoryPathManager.GetGraphConnectionCacheFile() );

			Trace.TraceInformation("Graph connection with application permissions has been created");

			return creator;
		}

		private IEnumerable<MsGraphDirectoryObject> GetDistributionGroups(IGraphApiConnection graphApiConnection, IUnifiedGroupMembershipSnapshot unifiedGroupMembership)
		{
			Trace.TraceInformation("Start processing unified groups");

			// We do not need to get standard mail-enabled security groups because we do not need their memberships (security and distribution groups memberships are not used in the snapshot).
			var allGroups =
				new MsGraphGroupApi()
					.GetAllUnifiedGroups( graphApiConnection );

			// Batching is chosen by setting. The batch collector takes the configured batch size,
			// and the other collector needs no size.
			var collector = _collectorSettings.UseBatchingInOffice365Membership
				? (IOffice365MembershipCollector) new Office365GroupBatchCollector(_collectorSettings.Office365MembershipBatchingSize ) 
				: new Office365GroupCollector();

			var office365Groups = allGroups.Select( g => new Office365Group( g ) );

			// For each collected group, all members and then all owners are yielded before the
			// group is appended to the membership snapshot. A principal that is both member and
			// owner is yielded twice; no deduplication happens here.
			foreach( var g in collector.Collect( graphApiConnection, office365Groups ) )
			{
				foreach( var member in g.Members )
					yield return member;
				foreach( var owner in g.Owners )
					yield return owner;
				unifiedGroupMembership.Append( g );
			}

			Trace.TraceInformation("Finish processing unified groups");
		}

		/// <summary>
		/// Reads mailboxes of the four user, shared, room and equipment types, compared
		/// case-insensitively. Only their external directory object ids go to the batched folder
		/// collector.
		/// </summary>
		private IEnumerable<MailboxFolder> GetMailbox(IGraphApiConnection graphApiConnection)
		{
			var batchCollector = new MailboxFolderBatchedCollector( graphApiConnection, _mailFoldersSettings, new MailFolderFilter() );

			using( var writer = new TransactionalWriterLockWrapper<MailboxFolder>( MailFolderStorageFactory.CreateTransactionalWriter( _permissionsSnapshotPathManager.GetMailFoldersPath() ), true ) )
			using( var mailboxReader = MailboxStorageFactory.CreateCollectionReader( _permissionsSnapshotPathManager.GetMailboxResultPath() ) )
			{
				var mailboxList = new CollectionReaderEnumerable<PSMailbox>( mailboxReader )
					.Where( e => string.Equals( e.Type, "UserMailbox", StringComparison.OrdinalIgnoreCase )
						|| string.Equals( e.Type, "SharedMailbox", StringComparison.OrdinalIgnoreCase )
						|| string.Equals( e.Type, "RoomMailbox", StringComparison.OrdinalIgnoreCase )
						|| string.Equals( e.Type, "EquipmentMailbox", StringComparison.OrdinalIgnoreCase ) )
					.Select( e => e.ExternalDirectoryObjectId );

				// Each folder is written before it is yielded, so the store holds everything the
				// caller has received.
				foreach( var mailboxFolder in batchCollector.Collect( mailboxList ) )
				{
					if( mailboxFolder is null )
						continue; //Skip disabled mailboxes

					writer.Append( mailboxFolder );
					yield return mailboxFolder;
				}

				// Reached only when the caller enumerates to the end. If enumeration stops early,
				// the writer is disposed without this commit.
				writer.Commit();
			}
		}

		/// <summary>
		/// Does nothing when none of the three group-type flags is on. Otherwise it runs up to two
		/// PowerShell tasks that write into one shared group-objects writer.
		/// </summary>
		private void CreatePermissionsSnapshot(NombaOnlineSettings nombaOnline, IPowershellConnectionPool pool)
		{
			if( !_collectorSettings.CollectDistributionGroupsPermissions && !_collectorSettings.CollectMailEnabledSecurityGroupsPermissions && !_collectorSettings.CollectDynamicDistributionGroupsPermissions)
				return;

			// The page size for group enumeration comes from the mailbox result size configured
			// for this container.
			var mailboxResultSize = ExchangeOnlineModuleSettingsManager.GetMailboxResultSize(nombaOnline.AuditSystemSettings.ContainerId);

			var tasks = new List<PowershellAsyncTaskRunner>();
			using(var storage = CreateMailboxWriter( _permissionsSnapshotPathManager.GetGroupObjectsPath() ) )
			{
				if (_collectorSettings.CollectDistributionGroupsPermissions || _collectorSettings.CollectMailEnabledSecurityGroupsPermissions)
				{
					// Per-operation commit is turned off so that the single storage.Commit below
					// commits the output of both tasks at once.
					var storageOperation = new MailboxSaverEnumeratorOperation(storage, false);
					storageOperation.Options.Commit = false;
					var task = new PowershellAsyncTaskRunner( pool, e => CreatePermissionsSnapshot( e, mailboxResultSize, new List<EnumeratorOperation<PSMailbox>>()
					{
						storageOperation,
					} ) );
					task.Start();
					tasks.Add( task );
				}

				if (this._collectorSettings.CollectDynamicDistributionGroupsPermissions)
				{

					var storageOperation = new MailboxSaverEnumeratorOperation(storage, false);
					storageOperation.Options.Commit = false;
					var task = new PowershellAsyncTaskRunner( pool, e => CreateDynamicDistributionGroup( e, mailboxResultSize, new List<EnumeratorOperation<PSMailbox>>()
					{
						storageOperation,
					} ));
					task.Start();
					tasks.Add( task );
				}

				// Each task is awaited in turn. Failures are only traced, so the commit below
				// still runs with whatever was written. Both task bodies also catch their own
				// exceptions.
				foreach( var runner in tasks )
				{
					try
					{
						runner.Wait();
					}
					catch( Exception e )
					{
						Trace.TraceError( "Collecting mailboxes finished with error {0}", e );
					}
				}

				storage.Commit();
			}
		}

		/// <summary>
		/// Chooses the group enumerator from the flags. Both flags give mail-security plus
		/// distribution groups, and distribution alone gives distribution groups. Otherwise only
		/// mail-enabled security groups are enumerated, since the caller starts this task only when
		/// at least one of the two flags is set.
		/// </summary>
		private void CreatePermissionsSnapshot(IPowershellConnection connection, uint pageSize,
			IEnumerable<EnumeratorOperation<PSMailbox>> operations)
		{
			Trace.TraceInformation("Collecting distribution groups");
			try
			{
				var emptyPermissionSecurityDescriptorCreator = new EmptyPermissionSecurityDescriptorCreator();
				// Both principal providers are wrapped with the shared LRU cache, so lookups from
				// parallel tasks reuse resolved principals. The native provider combines native
				// and group PowerShell lookups.
				var principalProvider = new CacheSecurityPrincipalDecorator( new PowerShellGroupSecurityPrincipalProvider(
					connection
				), SharedSecurityPrincipalLruCache.Instance );

				var nativePrincipalProvider = new CacheSecurityPrincipalDecorator( new CompositeSecurityPrincipalProvider(
					new PowerShellNativeSecurityPrincipalProvider( connection ),
					new PowerShellGroupSecurityPrincipalProvider( connection )
				), SharedSecurityPrincipalLruCache.Instance );
				var parser = new CommonPsMailboxParser( emptyPermissionSecurityDescriptorCreator, principalProvider, nativePrincipalProvider );

				IMailboxEnumerator enumerator;
				if (this._collectorSettings.CollectDistributionGroupsPermissions)
				{
					enumerator = this._collectorSettings.CollectMailEnabledSecurityGroupsPermissions ? MailboxEnumeratorFactory.CreateMailSecurityAndDistributionGroupEnumerator(parser, pageSize) : MailboxEnumeratorFactory.CreateDistributionGroupEnumerator(parser, pageSize);
				}
				else
				{
					enumerator = MailboxEnumeratorFactory.CreateMailSecurityGroupEnumerator(parser, pageSize);
				}

				// Runs the given operations, here the saver into the group-objects writer, over
				// the enumerated groups. Exceptions are traced and swallowed, so a failed task
				// does not fail the snapshot.
				MailboxEnumeratorOperationsManager.PerformOperations(enumerator, connection, operations);

				Trace.TraceInformation("Collecting distribution groups finished");
			}
			catch (Exception e)
			{
				Trace.TraceError("Collecting distribution groups finished with {0}", e );
			}
		}

		/// <summary>
		/// Builds the same parser setup as the distribution-group overload but enumerates dynamic
		/// distribution groups. Errors are traced and swallowed.
		/// </summary>
		private static void CreateDynamicDistributionGroup(IPowershellConnection connection, uint pageSize,
			IEnumerable<EnumeratorOperation<PSMailbox>> operations)
		{
			Trace.TraceInformation("Collecting dynamic distribution groups");
			try
			{
				var emptyPermissionSecurityDescriptorCreator = new EmptyPermissionSecurityDescriptorCreator();
				var principalProvider = new CacheSecurityPrincipalDecorator( new PowerShellGroupSecurityPrincipalProvider(
					connection
				), SharedSecurityPrincipalLruCache.Instance );

				var nativePrincipalProvider = new CacheSecurityPrincipalDecorator( new CompositeSecurityPrincipalProvider(
					new PowerShellNativeSecurityPrincipalProvider( connection ),
					new PowerShellGroupSecurityPrincipalProvider( connection )
				), SharedSecurityPrincipalLruCache.Instance );
				var parser = new CommonPsMailboxParser( emptyPermissionSecurityDescriptorCreator, principalProvider, nativePrincipalProvider );

				var enumerator = MailboxEnumeratorFactory.CreateDynamicDistributionGroupMailboxEnumerator(parser, pageSize);

				MailboxEnumeratorOperationsManager.PerformOperations(enumerator, connection, operations);
			}
			catch (Exception e)
			{
				Trace.TraceError("Collecting dynamic distribution groups finished with {0}", e );
			}

			// Outside the try, so this trace is written even after an error was logged.
			Trace.TraceInformation("Collecting dynamic distribution groups finished");
		}

		/// <summary>
		/// Factory handed to the connection pool. It creates each PowerShell connection from the
		/// scope settings and logger.
		/// </summary>
		private IPowershellConnection CreatePsConnection()
		{
			return PsConnectionsCreator.CreateConnectionForPermissions( _nombaSettings, _logger );
		}
	}
}
