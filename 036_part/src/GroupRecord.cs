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
        var text = this._displayName;
        return text;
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
        var flag = this._isDirSynched;
        return flag;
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
        var flag = this._isLockedOut;
        return flag;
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
        var text = this._userPrincipalName;
        return text;
    }

    public void SetMailNickname(string text)
    {
        this._userPrincipalName = text;
    }

    public Guid GetObjectId()
    {
        var guid = this._userPrincipalObjectId;
        return guid;
    }

    public void SetObjectId(Guid uuid)
    {
        this._userPrincipalObjectId = uuid;
    }
}
