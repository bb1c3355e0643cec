using Ellavan.AuditCore;
using Ellavan.Common.Services.IO;
using Ellavan.O365.AzureAd.Snapshot;

/// <summary>
/// Converts Azure Active Directory users to search nodes.
/// </summary>
internal sealed class UserNodeBuilder
{
    private readonly JsonObjectTextConveter<User> _jsonConverter = new JsonObjectTextConveter<User>();

    /// <summary>
    /// Converts AzureActiveDirectory object to search node.
    /// </summary>
    /// <param name="user">The user object.</param>
    /// <returns>Search node object.</returns>
    internal IACNode BuildUserNode(User user)
    {
        // The node name is a fresh GUID, so building the same user twice yields two distinct
        // nodes; the object ID is kept in the ID search field.
        var resultNode = ACNodeFactory.CreateNode(System.Guid.NewGuid().ToString());

        resultNode.SetAttribute(Ellavan.O365.AzureStateInTimeDataProvider.Resources.Resources.IDSearchField, user.ObjectId);

        string serializedJson = this._jsonConverter.ConvertToString(user);
        // The full JSON form of the user is stored under the permission field, so the node holds
        // the whole object, not just its ID.
        resultNode.SetAttribute(Ellavan.O365.AzureStateInTimeDataProvider.Resources.Resources.PermissionField, serializedJson);

        return resultNode;
    }
}
