using System;
using System.Diagnostics;

/// <summary>
/// Plain holder for values mapped from Get-AzureADUser output; the field names do not match the
/// accessors that use them.
/// </summary>
public sealed class GroupRecord
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _displayName;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _isDirSynched;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _isLockedOut;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _userPrincipalName;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Guid _userPrincipalObjectId;

    public string GetDisplayName()
    {
        return this._displayName;
    }

    public void SetDisplayName(string text)
    {
        this._displayName = text;
    }

    /// <summary>
    /// Returns the value stored by SetIsEnabled, which the mapper fills from "DirSyncEnabled".
    /// </summary>
    public bool GetIsEnabled()
    {
        return this._isDirSynched;
    }

    public void SetIsEnabled(bool flag)
    {
        this._isDirSynched = flag;
    }

    /// <summary>
    /// Returns the value stored by SetIsSecurityGroup, which the mapper fills from "Lockout".
    /// </summary>
    public bool GetIsSecurityGroup()
    {
        return this._isLockedOut;
    }

    public void SetIsSecurityGroup(bool flag)
    {
        this._isLockedOut = flag;
    }

    /// <summary>
    /// Returns the value stored by SetMailNickname, which the mapper fills from
    /// "UserPrincipalName".
    /// </summary>
    public string GetMailNickname()
    {
        return this._userPrincipalName;
    }

    public void SetMailNickname(string text)
    {
        this._userPrincipalName = text;
    }

    public Guid GetObjectId()
    {
        return this._userPrincipalObjectId;
    }

    public void SetObjectId(Guid uuid)
    {
        this._userPrincipalObjectId = uuid;
    }
}
