/*
 * Builds a DataCollectionCommand from a command node. When the given path matches a subscription
 * under the managed-objects command node, it also fills in the audited system, reading it as a
 * GUID from the name of that subscription's parent.
 */
using System;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

internal static class DataCollectionCommands
{
    internal static DataCollectionCommand CreateCommand(IACNode commandNode, string path)
    {
        var cmd = new DataCollectionCommand()
        {
            Name = commandNode.GetAttributeString(ConfigServerNames.CommandAttribute),
            Container = commandNode.GetName()
        };
        // With no matching subscription, the command keeps its default AuditedSystem.
        if (!TryGetCommandSubscriptionByPath(path, out var node)) return cmd;
        cmd.AuditedSystem = new Guid(node.GetParent().Name);
        return cmd;
    }

    private static IACNode GetManagedObjectsDataCollectionCommandNode()
    {
        var configServer = ConfigServerFactory.GetInstance();
        return configServer.RetrieveByPath(ConfigServerNames.ManagedObjectsDataCollectionCommandNodePath);
    }

    private static bool TryGetCommandSubscriptionByPath(string path, out IACNode cmdNode)
    {
        // Takes the first group whose children include the path (compared case-insensitively),
        // then that child itself; yields null when no group matches.
        cmdNode = GetManagedObjectsDataCollectionCommandNode()
            .ChildrenDict
            .Select(x => x.Value)
            .FirstOrDefault(x => x.ChildrenDict.Any(child => child.Value.Path.Equals(path, StringComparison.OrdinalIgnoreCase)))
            ?.ChildrenDict
            .FirstOrDefault(x => x.Value.Path.Equals(path, StringComparison.OrdinalIgnoreCase)).Value;
        return cmdNode != null;
    }
}
