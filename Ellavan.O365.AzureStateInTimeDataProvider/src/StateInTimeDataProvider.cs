using Ellavan.AuditCoreHelpers;
using Ellavan.AuditCore;
using Ellavan.Common.Services.IO;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.O365.AzureStateInTimeDataProvider.CoreTransport;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// This class performs conversion of AzureAD objects to search node.
/// </summary>
/// <typeparam name="T">The AzureAD object type.</typeparam>
internal sealed class TypedNodeBuilder<T> where T : AzureAdObject
{
    private readonly JsonObjectTextConveter<T> _jsonConverter = new JsonObjectTextConveter<T>();

    /// <summary>
    /// Converts AzureAD object to search node.
    /// </summary>
    /// <param name="objectToConvert">The AzureAD object.</param>
    /// <returns>Search node object.</returns>
    internal IACNode BuildObjectNode(T objectToConvert)
    {
        // Each call names the node with a new GUID, so node names never identify the object;
        // lookups go through the ID search field.
        var resultNode = ACNodeFactory.CreateNode(System.Guid.NewGuid().ToString());

        resultNode.SetAttribute(Ellavan.O365.AzureStateInTimeDataProvider.Resources.Resources.IDSearchField, objectToConvert.ObjectId);

        string serializedJson = this._jsonConverter.ConvertToString(objectToConvert);
        // The JSON form of the object is stored under the permission field, mirroring the user
        // node layout.
        resultNode.SetAttribute(Ellavan.O365.AzureStateInTimeDataProvider.Resources.Resources.PermissionField, serializedJson);

        return resultNode;
    }
}

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal static class ListValidator
{
    /// <summary>
    /// Checks whether the list is not empty.
    /// </summary>
    /// <typeparam name="T">The type parameter.</typeparam>
    /// <param name="sequence">The list of objects.</param>
    /// <returns>A value indicating whether this list has any items.</returns>
    internal static bool HasItems<T>(this List<T> sequence)
    {
        // A null list throws instead of counting as empty, so callers must tell missing apart from
        // empty.
        if (sequence is null)
        {
            throw new System.ArgumentNullException();
        }

        // Returns false for an empty list.
        return sequence.Count != 0;
    }
}
