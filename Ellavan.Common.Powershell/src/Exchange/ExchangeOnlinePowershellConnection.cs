using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading;
using Ellavan.Common.Powershell.Installer;

namespace Ellavan.Common.Powershell.Exchange
{
	/// <summary>
	/// Manages a PowerShell connection to Exchange Online.
	/// </summary>
	class ExchangeOnlineConnection : IPowershellConnection, IDisposable
	{
		ExchangeOnlineConnectionOptions connectionOptions;
		ExchangeOnlineCommandOptions commandOptions;

		readonly ExchangeOnlineSessionErrorHandler newSessionErrorHandler;

		/// <summary>
		/// This cmdlet doubles as the liveness probe in IsAlive, which is why it is always added to
		/// any explicit import list.
		/// </summary>
		public const string CmdletToImport = "Get-AcceptedDomain";

		PowershellConnection internalConnection;
		internal PowershellConnection InternalConnection { get { return this.internalConnection; } }

		void SetInternalConnection(PowershellConnection connection)
		{
			this.internalConnection = connection;
		}

		public ExchangeOnlineConnectionOptions Options => this.connectionOptions;

		/// <summary>
		/// Initializes a new instance of the <see cref="ExchangeOnlineConnection"/> class.
		/// </summary>
		/// <param name="connection">The implementation of IPowershellConnection interface.</param>
		/// <param name="connectionOptions">Connection options.</param>
		/// <param name="commandOptions">Command options.</param>
		/// <param name="newSessionErrorHandler">The handler for session errors.</param>
		public ExchangeOnlineConnection(PowershellConnection connection, ExchangeOnlineConnectionOptions connectionOptions, ExchangeOnlineCommandOptions commandOptions, ExchangeOnlineSessionErrorHandler newSessionErrorHandler = null)
		{
			this.SetInternalConnection(connection);
			this.connectionOptions = connectionOptions;
			this.commandOptions = commandOptions;
			// With no handler given, the base handler is used; the certificate factory methods
			// pass the V3 handler instead.
			this.newSessionErrorHandler = newSessionErrorHandler ?? new ExchangeOnlineSessionErrorHandler();
		}

		/// <summary>
		/// Opens the PowerShell connection to Exchange Online.
		/// </summary>
		public void Open()
		{
			// Calling Open on an already open connection does nothing, so callers can call it
			// before every use.
			if (this.State != PowershellConnectionState.Open)
			{
				// Retries run inside the overall timeout, so up to ConnectionRetryCount attempts
				// with their sleeps must all fit within ConnectionTimeout; a TimeoutException from
				// here reaches the caller rather than HandleAndWait.
				TimeoutExecutionPolicy.Execute(() => RetryExecutionPolicy.Execute(this.InternalConnection.Open, this.Options.ConnectionRetryCount, this.HandleAndWait), this.ConnectionTimeout);
				// The ConnectionOpened callback fires only after a successful open, and never when
				// the connection was already open.
				this.connectionOptions.ConnectionOpened?.Invoke(this);
			}
		}

		/// <summary>
		/// Creates the powershell command to execute on the specified connection.
		/// </summary>
		/// <returns>The powershell command to execute on the specified connection.</returns>
		public IPowershellCommand CreateCommand()
		{
			return new ExchangeOnlineCommand(this, this.commandOptions, this.newSessionErrorHandler);
		}

		/// <summary>
		/// Gets the state of the connection.
		/// </summary>
		public PowershellConnectionState State
		{
			get { return this.InternalConnection.State; }
		}

		/// <summary>
		/// Sets the connection state to broken.
		/// </summary>
		internal void SetBroken()
		{
			this.InternalConnection.SetBroken();
		}

		/// <summary>
		/// Gets the server name.
		/// </summary>
		public string Server
		{
			get { return this.InternalConnection.Server; }
		}

		/// <summary>
		/// Gets the connection timeout.
		/// </summary>
		public TimeSpan ConnectionTimeout
		{
			get { return this.InternalConnection.ConnectionTimeout; }
		}

		public void Dispose()
		{
			this.InternalConnection.Dispose();
		}

		/// <summary>
		/// A timeout marks the connection broken before rethrowing with the server name, so the
		/// next Open call reconnects instead of reusing a dead session.
		/// </summary>
		void HandleAndContinue(Exception e)
		{
			if (e is TimeoutException)
			{
				this.InternalConnection.SetBroken();

				throw new TimeoutException( string.Format(Properties.Resources.PowerShellConnectionTimeout, this.Server));
			}

			// Other errors go to the session handler, which may wait, reconnect or rethrow; if it
			// returns normally the retry goes on.
			this.newSessionErrorHandler.Handle(e);
		}

		/// <summary>
		/// Checks if the connection is alive.
		/// </summary>
		/// <returns>True if alive, False otherwise.</returns>
		public bool IsAlive()
		{
			// IsAlive runs a real command against the session, so it costs a round trip and turns
			// any failure into false instead of throwing.
			using (var command = new PowershellCommand(this.InternalConnection) { CommandText = CmdletToImport })
			{
				try
				{
					command.Execute();
				}
				catch (Exception error)
				{
					System.Diagnostics.Trace.TraceError("Connection is broken: {0}", error);
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Used as the retry callback: errors are handled first, then the loop sleeps
		/// ConnectionRetryTimeoutMs (30000 by default) before the next attempt.
		/// </summary>
		void HandleAndWait(Exception e)
		{
			this.HandleAndContinue(e);
			System.Diagnostics.Trace.TraceInformation("Retrying to open the connection in {0} ms.", this.Options.ConnectionRetryTimeoutMs);
			Thread.Sleep(this.Options.ConnectionRetryTimeoutMs);
		}
	}

	public class ExchangeOnlineConnectionOptions
	{
		readonly List<string> commandsToImport = new List<string>();

		public List<string> CommandsToImport => this.commandsToImport;

		/// <summary>
		/// ExchangeOnlineConnection event that enables configuring the opened Exchange Online PowerShell connection.
		/// </summary>
		public Action<IPowershellConnection> ConnectionOpened { get; set; }

		/// <summary>
		/// Defaults to 3 attempts, set in the constructor.
		/// </summary>
		public int ConnectionRetryCount { get; set; }

		public int ConnectionRetryTimeoutMs { get; set; } = 30000;

		/// <summary>
		/// 15 * 60 * 1000 = 900000 ms, matching the literal idle timeout used by the credential
		/// factory without options.
		/// </summary>
		public int IdleTimeoutMs { get; set; } = 15 * 60 * 1000;

		public ExchangeOnlineConnectionOptions()
		{
			this.ConnectionRetryCount = 3;
		}

		public string ExchangeOnlinePowerShellEndpoint { get; set; }

		public ModuleInstallationInfo ExchangeOnlineManagementModuleInfo { get; set; }
	}

	public static class ExchangeOnlinePowershellConnection
	{
		/// <summary>
		/// Creates a new instance of the powershell connection for Exchange Online.
		/// </summary>
		/// <param name="username">User name.</param>
		/// <param name="password">Password.</param>
		/// <returns>New instance of the powershell connection for Exchange Online.</returns>
		[Obsolete("This method is obsolete. It does not suppurt national clouds (GCC High environments).", false)]
		public static IPowershellConnection Create(string username, string password)
		{
			return ExchangeOnlinePowershellConnection.Create(() => PowershellHelper.CreateCredential(username, password));
		}

		/// <summary>
		/// Creates a new instance of the powershell connection for Exchange Online.
		/// </summary>
		/// <param name="username">User name.</param>
		/// <param name="password">Password.</param>
		/// <returns>New instance of the powershell connection for Exchange Online.</returns>
		[Obsolete("This method is obsolete. It does not suppurt national clouds (GCC High environments).", false)]
		public static IPowershellConnection Create(string username, System.Security.SecureString password)
		{
			return ExchangeOnlinePowershellConnection.Create(() => new PSCredential(username, password));
		}

		/// <summary>
		/// Creates a new instance of the powershell connection for Exchange Online.
		/// </summary>
		/// <param name="username">User name.</param>
		/// <param name="password">Password.</param>
		/// <returns>New instance of the powershell connection for Exchange Online.</returns>
		public static IPowershellConnection Create(string username, string password, ExchangeOnlineConnectionOptions connectionOptions, ExchangeOnlineCommandOptions commandOptions)
		{
			return ExchangeOnlinePowershellConnection.Create(() => PowershellHelper.CreateCredential(username, password), connectionOptions, commandOptions);
		}

		/// <summary>
		/// Creates a new instance of the powershell connection for Exchange Online.
		/// </summary>
		/// <param name="username">User name.</param>
		/// <param name="password">Password.</param>
		/// <returns>New instance of the powershell connection for Exchange Online.</returns>
		public static IPowershellConnection Create(string username, System.Security.SecureString password, ExchangeOnlineConnectionOptions connectionOptions, ExchangeOnlineCommandOptions commandOptions)
		{
			return ExchangeOnlinePowershellConnection.Create(() => new PSCredential(username, password), connectionOptions, commandOptions);
		}

		/// <summary>
		/// Creates a new instance of the powershell connection for Exchange Online.
		/// </summary>
		/// <param name="credentialProvider">Credential provider.</param>
		/// <returns>New instance of the powershell connection for Exchange Online.</returns>
		[Obsolete("This method is obsolete. It does not suppurt national clouds (GCC High environments).", false)]
		public static IPowershellConnection Create(Func<PSCredential> credentialProvider)
		{
			// Uses the fixed Constants.Uri and a 900000 ms idle timeout, ignoring any endpoint
			// option, and imports no command list.
			return new ExchangeOnlineConnection(new PowershellConnection(GetPowershellConnection(credentialProvider, Constants.Uri, 900000, null)), new ExchangeOnlineConnectionOptions(), new ExchangeOnlineCommandOptions());
		}

		/// <summary>
		/// Creates a new instance of the powershell connection for Exchange Online.
		/// </summary>
		/// <param name="credentialProvider">Credential provider.</param>
		/// <param name="connectionOptions">Connection options.</param>
		/// <param name="commandOptions">Command options.</param>
		/// <returns>New instance of the powershell connection for Exchange Online.</returns>
		public static IPowershellConnection Create(Func<PSCredential> credentialProvider, ExchangeOnlineConnectionOptions connectionOptions, ExchangeOnlineCommandOptions commandOptions)
		{
			// A null endpoint falls back to the default; the PowerShell path is always appended,
			// so the endpoint must not already end with it.
			var connectionUri = (connectionOptions.ExchangeOnlinePowerShellEndpoint ?? Constants.ExchangeOnlineEndpoint) + Constants.ExchangeOnlinePowerShellPath;

			var powershellConnection = new PowershellConnection(GetPowershellConnection(credentialProvider, connectionUri, connectionOptions.IdleTimeoutMs, connectionOptions.CommandsToImport));

			return new ExchangeOnlineConnection(powershellConnection, connectionOptions, commandOptions);
		}

		static IPowershellRunspace GetPowershellConnection(Func<PSCredential> credentialProvider, string connectionUri, int idleTimeoutMs, IEnumerable<string> commandsToImport)
		{
			List<string> v2Commands = null;
			// A null or empty list leaves v2Commands null, so no import list is passed; only a
			// non-empty list gets the liveness cmdlet appended.
			if (commandsToImport != null)
			{
				if (commandsToImport.Any())
				{
					v2Commands = commandsToImport.ToList();
					// Checked before adding so the probe cmdlet is not listed twice.
					if (!v2Commands.Contains(ExchangeOnlineConnection.CmdletToImport))
					{
						v2Commands.Add(ExchangeOnlineConnection.CmdletToImport);
					}
				}
			}

			// The host of the connection URI is passed along, so connectionUri must be an absolute
			// URI or the Uri constructor throws.
			return new LocalPowershellRunspace(connectionUri, Constants.EntraId_Audience, credentialProvider, new Uri(connectionUri).Host, idleTimeoutMs, v2Commands);
		}

		/// <summary>
		/// Creates a new instance of the powershell connection for Exchange Online.
		/// </summary>
		/// <param name="appId">App Id</param>
		/// <param name="certificateThumbprint">Certificate thumbprint</param>
		/// <param name="tenant">The tenant (organization) id</param>
		/// <returns>New instance of the powershell connection for Exchange Online.</returns>
		[Obsolete("This method is obsolete. It does not suppurt national clouds (GCC High environments).", false)]
		public static IPowershellConnection Create(string appId, string certificateThumbprint, string tenant)
		{
			// Runspace and connection get separate default option instances, so a change to one is
			// not seen by the other.
			return new ExchangeOnlineConnection(new PowershellConnection(GetPowershellConnection(certificateThumbprint, appId, tenant, Constants.Uri, new ExchangeOnlineConnectionOptions())), new ExchangeOnlineConnectionOptions(), new ExchangeOnlineCommandOptions(), new ExchangeOnlineV3SessionErrorHandler());
		}

		/// <summary>
		/// Creates a new instance of the powershell connection for Exchange Online.
		/// </summary>
		/// <param name="appId">App Id</param>
		/// <param name="certificateThumbprint">Certificate thumbprint</param>
		/// <param name="tenant">The tenant (organization) id</param>
		/// <returns>New instance of the powershell connection for Exchange Online.</returns>
		public static IPowershellConnection Create(string appId, string certificateThumbprint, string tenant, ExchangeOnlineConnectionOptions connectionOptions, ExchangeOnlineCommandOptions commandOptions)
		{
			var connectionUri = (connectionOptions.ExchangeOnlinePowerShellEndpoint ?? Constants.ExchangeOnlineEndpoint) + Constants.ExchangeOnlinePowerShellPath;

			return new ExchangeOnlineConnection(new PowershellConnection(GetPowershellConnection(certificateThumbprint, appId, tenant, connectionUri, connectionOptions)), connectionOptions, commandOptions, new ExchangeOnlineV3SessionErrorHandler());
		}

		static IPowershellRunspace GetPowershellConnection(string certificateThumbprint, string appId, string tenant, string connectionUri, ExchangeOnlineConnectionOptions connectionOptions)
		{
			// Only the idle timeout and module info come from the options; the command import list
			// is not used on this path.
			return new CertificatePowershellRunspace(connectionUri, certificateThumbprint, appId, tenant, connectionOptions.IdleTimeoutMs, connectionOptions.ExchangeOnlineManagementModuleInfo);
		}
	}
}
