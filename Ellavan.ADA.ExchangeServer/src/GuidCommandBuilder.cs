/*
 * Builds PowerShell commands that list the members of a distribution group named by a GUID. It
 * gives either one command for a single id or a creator that holds one parameter set per id and
 * builds commands through CreatePowershellCommand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Powershell;
using Ellavan.ADA.ExchangeServer.CommandExecution;

internal sealed partial class GuidCommandBuilder
{
    /// <summary>
    /// Creates the Get command for each of the objects.
    /// </summary>
    public static IRangeCommandCreator CreateGuidCommandCreator(IEnumerable<Guid> ids)
    {
        if(ids == null)
        {
            throw new ArgumentNullException();
        }
        
        // Each id becomes its own parameter set, with Identity in the "B" format: 32 hex digits
        // with hyphens, enclosed in braces. Duplicate ids give duplicate sets.
        var parameters = ids.Select(guid => new Dictionary<string, object>()
        {
            {ParamObjectId, guid.ToString("B")}
        })
        .ToList();

        var creator = new GenericCommandCreator(parameters, CreatePowershellCommand);

        return creator;
    }

    public static IPowershellCommand CreateGuidCommand(IPowershellConnection connection, Guid id)
    {
        // Unlike the creator path, a single command also asks for an unlimited ResultSize.
        var parameters = new Dictionary<string, object> { { ParamObjectId, id.ToString("B") }, {"ResultSize", "unlimited"} };
        return CreatePowershellCommand(connection, parameters);
    }

    public static IPowershellCommand CreatePowershellCommand(IPowershellConnection connection, Dictionary<string, object> parameters)
    {
        return PowershellCommandCreator.CreateCommand(connection, GetInternalName, parameters);
    }

    private const string ParamObjectId = "Identity";

    /// <summary>
    /// Lists the members of the group the Identity names.
    /// </summary>
    private const string GetInternalName = "Get-DistributionGroupMember";
}
