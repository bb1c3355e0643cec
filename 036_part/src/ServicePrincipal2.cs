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
        var text = this._displayName;
        return text;
    }

    public void SetAppName(string text)
    {
        this._displayName = text;
    }

    public Guid GetAppId()
    {
        var uuid = this._identifier;
        return uuid;
    }

    public void SetAppId(Guid uuid)
    {
        this._identifier = uuid;
    }

    public string GetHomepage()
    {
        var text = this._userPrincipalName;
        return text;
    }

    public void SetHomepage(string text)
    {
        this._userPrincipalName = text;
    }
}
