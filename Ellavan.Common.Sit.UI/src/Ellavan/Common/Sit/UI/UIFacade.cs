using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ellavan.AuditCore;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Tracer;
using Ellavan.Common.Sit.UI.SessionsState;
using Ellavan.Common.Sit.UI.StateInTimeCommand;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Executor;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Handler;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Reader;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Writer;

namespace Ellavan.Common.Sit.UI
{
	/// <summary>
	/// Lost from the decompiled tree; written from its caller (060 BaseSitManagerServiceFactory),
	/// IUIFacade and the classes it joins. The session state of the containers goes to the status
	/// node (SessionsState). The commands given in the UI are handled only once the historical
	/// sessions are unlocked: a command left running by an earlier run is then marked stopped, and
	/// each new command read by the handler goes to the executor, whose outcome the command state
	/// writer records. An upload runs on a worker thread with a token source of its own, so that a
	/// stop command can cancel it.
	/// </summary>
	public class UIFacade : IUIFacade
	{
		private readonly IProvider<IConfigServer> configServerProvider;
		private readonly string auditedSystemId;
		private readonly ICommandHandlerLog commandHandlerLog;
		private readonly ITracer tracer;
		private readonly SessionsState.SessionsState sessionsState;
		private readonly CommandReader commandReader;
		private readonly CommandStateWriter commandStateWriter;
		private readonly CommandExecutor commandExecutor;
		private readonly object sync = new object();
		private StateInTimeCommandHandler commandHandler;
		private CancellationTokenSource uploadTokenSource;

		public UIFacade(
			IProvider<IConfigServer> configServerProvider,
			string auditedSystemId,
			ILockPolicy sitStatusLockPolicy,
			IHistoricalSessionUploadRemoveLog historicalSessionLog,
			IUpdateStatusDateTimeLog updateStatusDateTimeLog,
			ICommandHandlerLog commandHandlerLog,
			ICommandExecutorLog commandExecutorLog,
			ITracer tracer)
		{
			this.configServerProvider = Throw.IfNullElseReturn(configServerProvider, nameof(configServerProvider));
			this.auditedSystemId = Throw.IfNullOrEmptyElseReturn(auditedSystemId, nameof(auditedSystemId));
			this.commandHandlerLog = Throw.IfNullElseReturn(commandHandlerLog, nameof(commandHandlerLog));
			this.tracer = Throw.IfNullElseReturn(tracer, nameof(tracer));

			sessionsState = new SessionsState.SessionsState(configServerProvider, auditedSystemId, sitStatusLockPolicy);
			commandReader = new CommandReader(configServerProvider, auditedSystemId, sitStatusLockPolicy);
			commandStateWriter = new CommandStateWriter(auditedSystemId, configServerProvider, updateStatusDateTimeLog, sitStatusLockPolicy);
			commandExecutor = new CommandExecutor(sessionsState, commandExecutorLog, historicalSessionLog);

			commandExecutor.OnStartingCommandExecution += commandStateWriter.CommandStarted;
			commandExecutor.OnCompletedCommand += commandStateWriter.CommandCompleted;
			commandExecutor.OnFailedCommandExecution += commandStateWriter.CommandFailed;
			commandExecutor.OnStoppedCommand += commandStateWriter.CommandStopped;

			commandStateWriter.Start();
		}

		public Action<ContainerKey, DateTime, ICancellationToken> OnHistoricalSessionRemoveHandler
		{
			set { commandExecutor.OnHistoricalSessionRemoveHandler = value; }
		}

		public Action<ContainerKey, DateTime, Action<ItemKey, DateTime, StatusLevel, Exception>, ICancellationToken> OnHistoricalSessionUploadHandler
		{
			set { commandExecutor.OnHistoricalSessionUploadHandler = value; }
		}

		public void SetContainerSessionsState(ContainerKey containerKey, ContainerSessionsState containerSessionsState)
		{
			sessionsState.SetOrAddContainerSessions(containerKey, containerSessionsState);
		}

		public void RemoveContainerSessionsState(ContainerKey containerKey)
		{
			sessionsState.RemoveContainerState(containerKey);
		}

		public void RemoveUnavailableContainers(ICollection<ContainerKey> availableContainerKeys, ICancellationToken cancellationToken)
		{
			sessionsState.RemoveUnavailableContainers(availableContainerKeys, cancellationToken);
		}

		public void UpdateState()
		{
			sessionsState.Save();
		}

		public void UnlockHistoricalSessions()
		{
			lock (sync)
			{
				if (commandHandler != null)
					return;

				try
				{
					commandStateWriter.ResetPreviousCommandIfNeeded(commandReader.ReadCommandState());
				}
				catch (Exception ex)
				{
					tracer.Error("Resetting the previous UI command failed: " + ex);
				}

				commandHandler = new StateInTimeCommandHandler(commandReader, configServerProvider, auditedSystemId, commandHandlerLog);
				commandHandler.NewCommandEvent += OnNewCommand;
			}
		}

		private void OnNewCommand(IStateInTimeCommand command)
		{
			if (command?.CommandName == SitConstants.Messages.MessageThree)
			{
				var source = new CancellationTokenSource();
				lock (sync)
					uploadTokenSource = source;
				Task.Run(() => commandExecutor.Execute(command, source));
			}
			else
			{
				CancellationTokenSource source;
				lock (sync)
					source = uploadTokenSource;
				commandExecutor.Execute(command, source);
			}
		}

		public void Dispose()
		{
			lock (sync)
			{
				commandHandler?.Dispose();
				uploadTokenSource?.Cancel();
			}

			commandStateWriter.Dispose();
			commandExecutor.Dispose();
		}
	}
}
