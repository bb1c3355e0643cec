/*
 * Turns the "members" or "memberOf" arrays of one Microsoft Graph delta node into
 * DiffQueryLinkChange entries and appends them to a list the caller supplies. "members" gives
 * links with source type Group and association HasMember. "memberOf" gives source type User and
 * association MemberOf. Each array element supplies the target's id and its cleaned "@odata.type",
 * and an "@removed" key marks the target deleted. The node's own id becomes the source id of every
 * link added in the call, and it is applied after all keys are read, so the order of keys in the
 * node does not matter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.Common.Services;

namespace Ellavan.O365.AzureAd.DiffQuery.TransitionalDataConversion.NodeConverters
{
    internal sealed class MsGraphNodeToLinkChangeConverter : INodeToLinkChangeConverter
    {
        /// <summary>
        /// Iterates lazily, skipping null elements and any element whose value is not a node. Each
        /// link is stamped with the current UTC time, and only its target fields are set here.
        /// </summary>
        private IEnumerable<DiffQueryLinkChange> ExtractLinks(IEnumerable<JsonVal> values)
        {
            foreach (var referenceValue in values)
            {
                var node = referenceValue?.GetNodeValue();
                if (node == null)
                {
                    continue;
                }

                var change = new DiffQueryLinkChange { CreationTime = DateTime.UtcNow };
                foreach (var key in node.Properties.Keys)
                {
                    if (key.EqualsOrdinalIgnoreCase("@removed"))
                    {
                        change.TargetDeleted = true;
                    }
                    else if (key.EqualsOrdinalIgnoreCase("id"))
                    {
                        // Throws FormatException when a member id is not a GUID.
                        change.TargetObject.Id = new Guid(node.Properties[key].GetValue());
                    }
                    else if (key.EqualsOrdinalIgnoreCase("@odata.type"))
                    {
                        change.TargetObject.Type = ClearODataType(node.Properties[key].GetValue());
                    }
                }

                yield return change;
            }
        }

        /// <summary>
        /// Returns false only for a null node; a node with no membership keys still returns true
        /// and adds nothing. The list is appended to and never cleared.
        /// </summary>
        public bool TryConvert(JsonNode node, List<DiffQueryLinkChange> change)
        {
            if (node == null)
            {
                return false;
            }

            string key;
            Guid? sObjectId = null;
            // This records where this call's links begin in the list.
            var firstNewIndex = change.Count;

            foreach (var prop in node.Properties.Keys)
            {
                key = prop;
                if (key.EqualsOrdinalIgnoreCase("id"))
                {
                    //we have to save source object id and pass it to outer routines
                    var tempSObjectId = new Guid(node.Properties[key].GetValue());
                    sObjectId = tempSObjectId;
                    continue;
                }

                string sObjectType;
                string assocType;

                if (key.EqualsOrdinalIgnoreCase("members"))
                {
                    /* Sample of JSON for response containing Groups changes.
                       "value": [{ "members": [
                              { "id": "b1d62586-e24f-47fe-b225-69ba4eadb3fb",
                                "@odata.type": "#Microsoft.DirectoryServices.Group"},
                              { "id": "5253safa5-aa53-45fb-87e1-f14c6bf54f47",
                                "@odata.type": "#Microsoft.DirectoryServices.Group"
                              }]}]
                     */
                    sObjectType = "Group";
                    assocType = "HasMember";
                }
                else if (key.EqualsOrdinalIgnoreCase("memberOf"))
                {
                    /* Sample of JSON for response containing Users changes.
                       "value": [{ "memberOf": [
                              { "id": "6253aba2-aa42-4aab-87b1-f14c8bf545f7",
                                "@odata.type": "#Microsoft.DirectoryServices.Group"},
                              { "id": "7225aa3f-3aa2-4a4a-9aba-542bf4c4b4f7",
                                "@odata.type": "#Microsoft.DirectoryServices.Group"
                              }]}]
                     */
                    sObjectType = "User";
                    assocType = "MemberOf";
                }
                else
                {
                    continue;
                }

                // ToList runs the lazy extraction once, before the source type and association are
                // stamped onto each link.
                var links = ExtractLinks(node.Properties[key].GetValues()).ToList();
                foreach (var el in links)
                {
                    el.SourceObject.Type = sObjectType;
                    el.AssociationType = assocType;
                    change.Add(el);
                }
            }

            // This walks only the links added by this call, so links already in it from earlier
            // calls keep their source id.
            foreach (var el in change.Skip(firstNewIndex))
            {
                // When the node has no "id" key, the new links keep whatever source id they were
                // created with.
                if (sObjectId != null)
                {
                    el.SourceObject.Id = sObjectId.Value;
                }
            }

            return true;
        }

        /// <summary>
        /// Drops everything up to and including the first dot and passes the rest through
        /// ToTitleCase; e.g. "#microsoft.graph.user" becomes ToTitleCase of "graph.user". A value
        /// whose first dot is at index 0 or at the end is returned unchanged, and null or empty
        /// gives "".
        /// </summary>
        private string ClearODataType(string sourceType)
        {
            if (string.IsNullOrEmpty(sourceType))
            {
                return "";
            }

            var firstDotIndex = sourceType.IndexOf(".", StringComparison.OrdinalIgnoreCase);

            if (firstDotIndex > 0)
            {
                if (firstDotIndex < sourceType.Length - 1)
                {
                    return sourceType.Substring(firstDotIndex + 1).ToTitleCase();
                }
            }

            return sourceType;
        }
    }
}
