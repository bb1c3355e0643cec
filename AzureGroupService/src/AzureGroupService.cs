using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Powershell;
using Ellavan.Common.Powershell.AzureAD;
using Ellavan.Common.Powershell.Extensions;

/// <summary>
/// Wraps Get-AzureADUser, membership lookup and Add-AzureADGroupOwner calls on one shared
/// connection.
/// </summary>
public sealed class AzureGroupService
{
    private readonly AzureADConnection _azureADConnection;

    public AzureGroupService(AzureADConnection azureADConnection)
    {
        this._azureADConnection = azureADConnection;
    }

    /// <summary>
    /// A null value omits the filter parameter, so the cmdlet returns every user.
    /// </summary>
    private IEnumerable<GroupRecord> GetUserCollectionByParameter(string attributeName, object attributeValue)
    {
        var command = this._azureADConnection.CreateCommand();
        command.CommandText = "Get-AzureADUser";
        var includeParameter = attributeValue != null;

        if (includeParameter)
        {
            command.Parameters.Add(new PowershellCommandParameter(attributeName, attributeValue));
        }

        var collection = this.ExtractUsers(command.Execute());
        return collection;
    }

    public GroupRecord GetGroupByName(string upn)
    {
        // Only the first match is used; with no match this returns null.
        var user = this.GetUserCollectionByParameter("UserPrincipalName", upn).FirstOrDefault();
        return user;
    }

    public IEnumerable<GroupRecord> GetAllGroups()
    {
        var collection = this.GetUserCollectionByParameter(null, null);
        return collection;
    }

    private IEnumerable<GroupRecord> ExtractUsers(IEnumerable<System.Management.Automation.PSObject> psObjectsCollection)
    {
        var list = new List<GroupRecord>();

        foreach (var psObject in psObjectsCollection)
        {
            list.Add(CreateUserObject(psObject));
        }

        return list;
    }

    private static GroupRecord CreateUserObject(System.Management.Automation.PSObject psObject)
    {
        var user = new GroupRecord();
        // Uses the non-generic GetAttribute overload for string values.
        user.SetDisplayName(psObject.GetAttribute("DisplayName"));
        user.SetIsEnabled(psObject.GetAttribute<bool>("DirSyncEnabled"));
        user.SetIsSecurityGroup(psObject.GetAttribute<bool>("Lockout"));
        user.SetMailNickname(psObject.GetAttribute("UserPrincipalName"));
        user.SetObjectId(psObject.GetAttribute<Guid>("ObjectId"));
        return user;
    }

    public bool IsMemberByName(string principal, Guid userPrincipalObjectId)
    {
        // A name with no match yields null from GetGroupByName, so GetObjectId throws
        // NullReferenceException.
        var ifMemberOfGroup = this.IsMemberById(this.GetGroupByName(principal).GetObjectId(), userPrincipalObjectId);
        return ifMemberOfGroup;
    }

    public bool IsMemberById(Guid principal, Guid userPrincipalObjectId)
    {
        var memberCollection = this._azureADConnection.CreateCommand();
        memberCollection.CommandText = "Get-AzureADUserMembership/c";
        memberCollection.Parameters.Add(new PowershellCommandParameter("ObjectId", principal));
        var psObjectsCollection = memberCollection.Execute();
        // Reports membership if any returned object carries the given ObjectId; an empty result
        // gives false.
        var any = psObjectsCollection.Any(x => x.GetAttribute<Guid>("ObjectId") == userPrincipalObjectId);
        return any;
    }

    private void ChangeMembership(string command, Guid userPrincipalObjectId, string principal, object principalValue, string mailAttribute, string mailAddress)
    {
        var pcmd = this._azureADConnection.CreateCommand();
        pcmd.CommandText = command;
        pcmd.Parameters.Add(new PowershellCommandParameter(principal, principalValue));
        pcmd.Parameters.Add(new PowershellCommandParameter("RefObjectId", userPrincipalObjectId));
        // The mail parameter is added only when both its name and value are non-null.
        var includeParameter = mailAttribute != null && mailAddress != null;

        if (includeParameter)
        {
            // All public callers pass "RefObjectId" as mailAttribute, which was already added just
            // above, so the parameter is added twice.
            pcmd.Parameters.Add(new PowershellCommandParameter(mailAttribute, mailAddress));
        }

        pcmd.Execute();
    }

    public void AddMemberByName(string principal, Guid userPrincipalObjectId, string mailAddress)
    {
        this.ChangeMembership("Add-AzureADGroupOwner", userPrincipalObjectId, "UserPrincipalName", principal, "RefObjectId", mailAddress);
    }

    public void AddMemberById(Guid principal, Guid userPrincipalObjectId, string mailAddress)
    {
        this.ChangeMembership("Add-AzureADGroupOwner", userPrincipalObjectId, "ObjectId", principal, "RefObjectId", mailAddress);
    }

    /// <summary>
    /// Issues the same Add-AzureADGroupOwner call as AddMemberByName with the same arguments.
    /// </summary>
    public void RemoveMemberByName(string principal, Guid userPrincipalObjectId, string mailAddress)
    {
        this.ChangeMembership("Add-AzureADGroupOwner", userPrincipalObjectId, "UserPrincipalName", principal, "RefObjectId", mailAddress);
    }

    /// <summary>
    /// Issues the same Add-AzureADGroupOwner call as AddMemberById with the same arguments.
    /// </summary>
    public void RemoveMemberById(Guid principal, Guid userPrincipalObjectId, string mailAddress)
    {
        this.ChangeMembership("Add-AzureADGroupOwner", userPrincipalObjectId, "ObjectId", principal, "RefObjectId", mailAddress);
    }
}
