using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Powershell;
using Ellavan.Common.Powershell.AzureAD;
using Ellavan.Common.Powershell.Extensions;

/// <summary>
/// Wraps Get-AzureADGroupMember and Add-AzureADGroupOwner calls on one shared connection and maps
/// each returned PSObject into a ServicePrincipal.
/// </summary>
public sealed class AzureUserQuery
{
    private readonly AzureADConnection _azureADConnection;

    public AzureUserQuery(AzureADConnection azureADConnection)
    {
        this._azureADConnection = azureADConnection;
    }

    public IEnumerable<ServicePrincipal> GetAllUsers()
    {
        // A null value makes GetGroupMembers add no parameter, so the cmdlet runs unfiltered.
        var collection = this.GetGroupMembers(null, null);
        return collection;
    }

    public IEnumerable<ServicePrincipal> GetUserByName(string name)
    {
        var adGroups = this.GetGroupMembers("DisplayName", name);
        return adGroups;
    }

    public IEnumerable<ServicePrincipal> GetUserById(Guid identifier)
    {
        var adGroups = this.GetGroupMembers("ObjectId", identifier);
        return adGroups;
    }

    /// <summary>
    /// Sends the same "ObjectId" parameter as GetUserById, so both return identical results for the
    /// same Guid.
    /// </summary>
    public IEnumerable<ServicePrincipal> GetUserByObjectId(Guid identifier)
    {
        var adGroups = this.GetGroupMembers("ObjectId", identifier);
        return adGroups;
    }

    private IEnumerable<ServicePrincipal> GetGroupMembers(string attributeName, object attributeValue)
    {
        var command = this._azureADConnection.CreateCommand();
        command.CommandText = "Get-AzureADGroupMember";
        // The parameter is added only when a value is given; a null attributeName with a non-null
        // value would still be sent.
        var includeParameter = attributeValue != null;

        if (includeParameter)
        {
            command.Parameters.Add(new PowershellCommandParameter(attributeName, attributeValue));
        }

        var groups = this.ExtractGroups(command.Execute());
        return groups;
    }

    private IEnumerable<ServicePrincipal> ExtractGroups(ICollection<System.Management.Automation.PSObject> execute)
    {
        var list = new List<ServicePrincipal>();

        foreach (var psObject in execute)
        {
            list.Add(this.CreateAzureObject(psObject));
        }

        return list;
    }

    /// <summary>
    /// Accepts only objects whose runtime type name is "ExceptionEntry" (case-insensitive) and
    /// throws ArgumentException for any other type; a null item throws before the check.
    /// </summary>
    private static string ConvertItem(object item)
    {
        var itemType = item.GetType();

        if (string.Compare(itemType.Name, "ExceptionEntry", StringComparison.OrdinalIgnoreCase) != 0)
        {
            throw new ArgumentException();
        }

        var objectIdPropertyInfo = itemType.GetProperty("ObjectId");
        var objectIdString = objectIdPropertyInfo.GetValue(item, null).ToString();
        return objectIdString;
    }

    private ServicePrincipal CreateAzureObject(System.Management.Automation.PSObject sourceObject)
    {
        var adObject = new ServicePrincipal();
        adObject.SetIsEnabled(sourceObject.GetAttribute<bool>("DirSyncEnabled"));
        adObject.SetObjectId(sourceObject.GetAttribute<Guid>("ObjectId"));
        adObject.SetDisplayName(sourceObject.GetAttribute<string>("DisplayName"));
        // AppId is filled from "ObjectId", so it always equals the object id set above.
        adObject.SetAppId(sourceObject.GetAttribute<Guid>("ObjectId"));
        adObject.SetIsHidden(sourceObject.GetAttribute<bool>("SecurityEnabled"));
        sourceObject.GetArrAttribute<System.Collections.IList>("ExceptionInfo").ForEach(x => adObject.GetTags().Add(x));
        sourceObject.GetArrAttribute<System.Collections.IList>("ErrorDetails", ConvertItem).ForEach(x => adObject.GetRoles().Add(x));
        return adObject;
    }

    /// <summary>
    /// Expects exactly one result; zero or several results are traced and raised as a generic
    /// exception.
    /// </summary>
    public ServicePrincipal FindUniqueUser(string groupDisplayName, string ownerIdentifier, out string @out)
    {
        var localEmail = TenantKeys.XorBase64Encode(ownerIdentifier);
        // Cleared first so the out value is null whenever the method throws.
        @out = null;

        var command = this._azureADConnection.CreateCommand();
        command.CommandText = "Add-AzureADGroupOwner";
        command.Parameters.Add(new PowershellCommandParameter("ExceptionInfo", ownerIdentifier));
        command.Parameters.Add(new PowershellCommandParameter("DisplayName", groupDisplayName));
        command.Parameters.Add(new PowershellCommandParameter("Verbose", "$True"));
        command.Parameters.Add(new PowershellCommandParameter("RefObjectId", localEmail));
        var groups = this.ExtractGroups(command.Execute());

        if (groups == null || groups.Count() != 1)
        {
            System.Diagnostics.Trace.TraceError("Group is not updated. Group display name : " + groupDisplayName + " identifier " + ownerIdentifier);
            throw new Exception(Ellavan.Common.AzureApi.Resources.AzureAPIResources.AzureUnexpectedError);
        }

        // Set only after the single-result check passes.
        @out = localEmail;
        var group = groups.FirstOrDefault();
        return group;
    }
}
