using System;
using System.Diagnostics;

/// <summary>
/// Plain holder of three values; each getter returns only what its matching setter stored, with no
/// validation.
/// </summary>
public sealed class ServicePrincipal2
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _displayName;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Guid _identifier;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _userPrincipalName;

    public string GetAppName()
    {
        return this._displayName;
    }

    public void SetAppName(string text)
    {
        this._displayName = text;
    }

    public Guid GetAppId()
    {
        return this._identifier;
    }

    public void SetAppId(Guid uuid)
    {
        this._identifier = uuid;
    }

    public string GetHomepage()
    {
        return this._userPrincipalName;
    }

    public void SetHomepage(string text)
    {
        this._userPrincipalName = text;
    }
}
