/*
 * Settings for an AzureAD connection: a callback raised whenever the connection is opened, and the
 * number of attempts Open makes.
 */
namespace Ellavan.Common.Powershell.AzureAD;

using global::System;

public class AzureADConnectionOptions
{
    private Action<IPowershellConnection> _connectionOpened;

    private int _connectionRetryCount;

    public AzureADConnectionOptions()
    {
        // Open uses this as the attemptCount passed to the retry policy.
        ConnectionRetryCount = 3;
    }

    public Action<IPowershellConnection> ConnectionOpened
    {
        get
        {
            return _connectionOpened;
        }
        set
        {
            _connectionOpened = value;
        }
    }

    public int ConnectionRetryCount
    {
        get
        {
            return _connectionRetryCount;
        }
        set
        {
            _connectionRetryCount = value;
        }
    }
}
