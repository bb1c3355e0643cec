/*
 * Assembles the composite change handler for AD analyzer sessions. It combines optional
 * nested-group membership, membership tracking, real-time transaction buffering, audit-core
 * conversion, logon handling and summary dumps. The constructor opens the repository and fixes the
 * session start time. The buffer and the audit-core handler both use that start time, so they
 * belong to the same session. The audit-core handler is built inside a try block: if building it
 * fails, the failure is logged and that handler is left out while the others are still added.
 * Handlers go into the composite in the order they are added.
 */
using System;
using System.Diagnostics;

using Ellavan.ADA.ActiveDirectory;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.MembershipTracking;
using Ellavan.ADA.Common.NodeHelpers;
using Ellavan.ADA.Common.Properties;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Utils;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;
// Ellavan.ADA.Common (011) has an IChangeHandler too (the LDAP entry handlers); the change handlers here are 026's.
using IChangeHandler = Ellavan.ADA.Workflow.IChangeHandler;

/// <summary>
/// The factory of the change handler that tracks membership, logons and summary dumps
/// </summary>
internal sealed class MembershipChangeHandlerFactory
{
	/// <summary>
	/// Captured once in the constructor, so repeated `CreateChangeHandler` calls on one instance
	/// reuse the same session start.
	/// </summary>
	private readonly DateTime _sessionStartTime;
	private readonly ILogger _logger;
	private readonly ActiveDirectorySettings _settings;
	private readonly Repository _repository;

	/// <summary>
	/// Initializes a new instance of the <see cref="MembershipChangeHandlerFactory"/> class.
	/// </summary>
	/// <param name="settings">The settings.</param>
	/// <param name="collectorLogger">The collector logger.</param>
	public MembershipChangeHandlerFactory( ActiveDirectorySettings settings, ILogger collectorLogger )
	{
		_settings = settings;
		// The repository is created once, and every handler that needs archive storage shares it.
		_repository = RepositoryFactory.CreateStaRepository(
			settings.CommonSettings.AuditArchive,
			settings.ScopeSettings
		);
		_sessionStartTime = DateTime.UtcNow;
		_logger = collectorLogger;
	}

	#region handler creation

	/// <summary>
	/// Creates the change handler.
	/// </summary>
	/// <returns>Returns an instance of <see cref="IChangeHandler"/> for collector processing</returns>
	public IChangeHandler CreateChangeHandler()
	{
		return CreateCollectionProcessHandlerWithDump();
	}

	/// <summary>
	/// Creates the collection process handler with dump.
	/// </summary>
	/// <returns></returns>
	private SafeCompositeChangeHandler CreateCollectionProcessHandlerWithDump()
	{
		var changeHandlers = new System.Collections.Generic.List<IChangeHandler>();

		// Only a registry value of exactly 1 adds the nested-group handler; any other value skips
		// it.
		if( RegistryKeysManager.Instance.ADChangeReporterKeys.NestedGroupsMembership == 1 )
		{
			changeHandlers
				.Add( new GroupMembershipHandler(
					_settings.ScopeSettings.Name,
					_repository.ActiveDirectoryAuditArchive.Membership.CurrentMembershipDatabase,
					_settings.ScopeSettings.AccountInfo,
					_logger
					)
				);
		}
		// The membership handler is added on every call, whatever the registry value.
		changeHandlers
			.Add(
				new MembershipHandler(
				_settings.ScopeSettings.Name,
				_settings.ScopeSettings.AccountInfo,
				_settings.AuditSystemCommonSettings.Membership,
				_repository.ActiveDirectoryAuditArchive.Membership.CurrentMembershipDatabase,
				_logger
				)
			);

		// One buffer instance is handed both to the real-time transaction handler and to the
		// audit-core handler below.
		var buffer = ConveyorFactoryHelper
			.CreateBuffer<ADChangeElem>( _repository.AuditArchiveDirectory, _sessionStartTime, eSessionProvider.ADChangeReporter );

		changeHandlers.Add( new RealTimeTransactionHandler( buffer ) );

		// A failure while building the converter chain or the audit-core handler is caught here.
		// The composite is then returned without that handler instead of the exception
		// propagating.
		try
		{
			var membershipToNodeConverter = new MembershipToNodeConverter(
				CreateMembershipManager(),
				_settings.AuditSystemCommonSettings.Membership,
				IsNestedGroupsSettingsEnabled()
			);

			var converter = new AuditCoreChangesConverter(
				new ActiveDirectoryChangeToNodeConverter( ProductInfo.ProductId ),
				new MembershipToNodeConverterLoggingWrapper(
					membershipToNodeConverter,
					_settings.ScopeSettings.Name,
					_logger
				)
			);

			IChangeHandler smartHandler = ConveyorFactoryHelper
				.CreateAuditCoreHandler<ADChangeElem>(
					_settings.TaskInfo.ActiveDirectoryConfiguration,
					converter,
					new Ellavan.Auditing.Workflow.Session
					{
						AuditSystem = new Guid( ResourceStrings.GetString( 536772591 ) ),
						ManagedObjectName = _settings.AuditSystemSettings.ContainerName,
						ManagedObject = _settings.AuditSystemSettings.ContainerId,
						ProductId = ProductInfo.ActiveDirectoryCollectorInfo.ProductId,
						AuditItemType = _settings.ScopeSettings.Type,
						AuditItemValue = _settings.ScopeSettings.Name,
					},
					_sessionStartTime,
					eSessionProvider.ADChangeReporter,
					ChangeProviderType.ADAnalyzer,
					buffer,
					_repository.AuditArchiveDirectory,
					_logger );

			// Wrapping the handler lists the converter as a disposable, tying its disposal to this
			// handler.
			changeHandlers.Add( new DisposingHandler( smartHandler, new System.Collections.Generic.List<IDisposable> { converter } ) );
		}
		catch( Exception ex )
		{
			// Two resource strings are each passed through `RemoveDoubles` on the exception
			// message before it is formatted into the membership-refresh error text.
			string message = string.Format(
				Resources.STR_ERROR_MEMBERSHIP_REFRESH,
				StringHelper.RemoveDoubles(
					StringHelper.RemoveDoubles( ex.Message, ResourceStrings.GetString( 536771061 ) ),
					ResourceStrings.GetString( 536770946 )
				)
			);

			// The record is tagged as `ADChangeReporter`, while the composite returned below uses
			// `ADAnalyzer`.
			_logger.LogRecord( new ServiceRecord(
				message,
				_settings.ScopeSettings.Name,
				Status.Error,
				ChangeProviderType.ADChangeReporter.ToString()
			) );

			Trace.TraceError( ResourceStrings.GetString( 536770954 ), ex.ToString() );
		}

		var logonHandlerFactory = new LogonHandlerFactory( _settings.AuditSystemSettings, _logger );

		// The logon handler is built from the task's Active Directory configuration and added
		// whether or not the audit-core step succeeded.
		changeHandlers.Add( logonHandlerFactory.CreateLogonHandler( _settings.TaskInfo.ActiveDirectoryConfiguration ) );

		// Dumps go to the repository's AD summary dump directory and are written through the
		// mapped dump writer factory.
		var dumpSaver = new SummaryDumpSaverHandler<ADChangeElem>(
			_repository.AdSummaryDumpsDirectory,
			_logger,
			_settings.ScopeSettings.Name,
			new AdSummaryMapedDumpWriterFactory()
			);
		changeHandlers.Add( dumpSaver );

		// All collected handlers are wrapped with `ADAnalyzer` as the provider type and null as
		// the last argument.
		return new SafeCompositeChangeHandler(
			changeHandlers,
			ChangeProviderType.ADAnalyzer,
			_logger, null
			);
	}

	#endregion

	private bool IsNestedGroupsSettingsEnabled()
	{
		// Reads the same registry value tested when deciding whether to add the nested-group
		// handler.
		return RegistryKeysManager.Instance.ADChangeReporterKeys.NestedGroupsMembership == 1;
	}

	private IMembershipManager CreateMembershipManager()
	{
		// History is read from the repository's membership archive for this scope and account.
		return new MembershipHistoryManager(
			_settings.ScopeSettings.Name,
			_repository.ActiveDirectoryAuditArchive.Membership,
			_settings.ScopeSettings.AccountInfo
		);
	}
}
