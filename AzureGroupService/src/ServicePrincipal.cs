using System;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Plain holder for values mapped from Get-AzureADGroupMember output by AzureUserQuery; written from
/// that caller (missing from the tree), with only the members it calls.
/// </summary>
public sealed class ServicePrincipal
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _isEnabled;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Guid _objectId;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _displayName;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Guid _appId;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _isHidden;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly List<string> _tags = new List<string>();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly List<string> _roles = new List<string>();

    public void SetIsEnabled(bool flag)
    {
        this._isEnabled = flag;
    }

    public void SetObjectId(Guid uuid)
    {
        this._objectId = uuid;
    }

    public void SetDisplayName(string text)
    {
        this._displayName = text;
    }

    public void SetAppId(Guid uuid)
    {
        this._appId = uuid;
    }

    public void SetIsHidden(bool flag)
    {
        this._isHidden = flag;
    }

    /// <summary>
    /// The caller adds to the list it gets back, so it is created with the object.
    /// </summary>
    public List<string> GetTags()
    {
        return this._tags;
    }

    public List<string> GetRoles()
    {
        return this._roles;
    }
}
