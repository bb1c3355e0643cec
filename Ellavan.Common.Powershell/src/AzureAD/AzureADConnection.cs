/*
 * Wraps a PowershellConnection for AzureAD work. Open runs the inner connection's Open under a
 * timeout policy and a retry policy, then raises the ConnectionOpened callback. CreateCommand
 * returns commands bound to this wrapper and its command options, and those commands call back
 * into IsAlive, Dispose and Open to reconnect. IsAlive and TenantId both run
 * Get-MsolCompanyInformation through a plain PowershellCommand. TenantId caches the result of the
 * first successful lookup.
 */
namespace Ellavan.Common.Powershell.AzureAD;

using global::System;
using global::System.Collections.Generic;
using global::System.Diagnostics;
using global::System.Linq;
using global::System.Management.Automation;
using global::Ellavan.Common.Powershell.Properties;

public class AzureADConnection : IPowershellConnection, IDisposable
{
    private AzureADConnectionOptions _connectionOptions;

    private AzureADCommandOptions _commandOptions;

    private PowershellConnection _connection;

    /// <summary>
    /// Guid.Empty means the tenant has not been read yet; any other value is served from this cache
    /// with no further command.
    /// </summary>
    private Guid _tenantId = Guid.Empty;

    public AzureADConnection(PowershellConnection connection, AzureADConnectionOptions connectionOptions, AzureADCommandOptions commandOptions)
    {
        InternalConnection = connection;
        _connectionOptions = connectionOptions;
        _commandOptions = commandOptions;
    }

    internal PowershellConnection InternalConnection
    {
        get
        {
            return _connection;
        }

        private set
        {
            _connection = value;
        }
    }

    public AzureADConnectionOptions Options
    {
        get
        {
            return _connectionOptions;
        }
    }

    /// <summary>
    /// Does nothing when the inner connection already reports Open, so the callback below is not
    /// raised again.
    /// </summary>
    public void Open()
    {
        if (State != PowershellConnectionState.Open)
        {
            // ConnectionTimeout bounds the whole retry sequence, which makes up to
            // ConnectionRetryCount attempts (3 by default). The handler turns a TimeoutException
            // into one with the resource message formatted with Server, which this class returns
            // as null. Other exceptions are left to the retry policy.
            TimeoutExecutionPolicy.Execute(() =>
            {
                RetryExecutionPolicy.Execute(
                    action: () =>
                    {
                        InternalConnection.Open();
                    },
                    attemptCount: Options.ConnectionRetryCount,
                    handler: (exc) =>
                    {
                        if (exc is TimeoutException)
                        {
                            throw new TimeoutException(string.Format(Resources.PowerShellConnectionTimeout, Server));
                        }
                    });
            }, ConnectionTimeout);

            // Runs only after a real open, and receives this wrapper rather than the inner
            // connection.
            var connectionOpened = this._connectionOptions.ConnectionOpened;
            if (connectionOpened != null)
            {
                connectionOpened(this);
            }
        }
    }

    public IPowershellCommand CreateCommand()
    {
        return new AzureADPowershellCommand(this, _commandOptions);
    }

    public PowershellConnectionState State
    {
        get
        {
            return InternalConnection.State;
        }
    }

    /// <summary>
    /// Always null for this connection type.
    /// </summary>
    public string Server
    {
        get
        {
            return null;
        }
    }

    public TimeSpan ConnectionTimeout
    {
        get
        {
            return InternalConnection.ConnectionTimeout;
        }
    }

    public void Dispose()
    {
        InternalConnection.Dispose();
    }

    /// <summary>
    /// Uses a plain PowershellCommand rather than CreateCommand because AzureADPowershellCommand's
    /// error handler calls IsAlive. Going through that handler here would loop. Any exception is
    /// logged and reported as false.
    /// </summary>
    public bool IsAlive()
    {
        PowershellCommand command = new PowershellCommand(InternalConnection);
        using (command)
        {
            try
            {
                command.CommandText = "Get-MsolCompanyInformation";
                {
                    command.Execute();
                }
            }
            catch (Exception ex)
            {
                System.Exception exc = ex;
                Trace.TraceError("Exception occured during test execution", exc);
                return false;
            }
        }

        return true;
    }

    public Guid TenantId
    {
        get
        {
            // A failed lookup, or one that does not return exactly one object, leaves the cache
            // empty, so the next read tries again.
            if (_tenantId == System.Guid.Empty)
            {
                PowershellCommand command = new PowershellCommand(InternalConnection);
                using (command)
                {
                    command.CommandText = "Get-MsolCompanyInformation";
                    try
                    {
                        ICollection<PSObject> psObjects = command.Execute();

                        if (psObjects != null)
                        {
                            if (psObjects.Count == 1)
                            {
                                // Reads the ObjectId attribute of the single company information
                                // object.
                                _tenantId = psObjects.FirstOrDefault().GetAttribute<Guid>("ObjectId");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Exception exc = ex;
                        // The error is only traced; the getter still returns Guid.Empty rather
                        // than throwing.
                        Trace.TraceError("Exception occured during test execution", exc);
                    }
                }
            }

            return _tenantId;
        }
    }
}
