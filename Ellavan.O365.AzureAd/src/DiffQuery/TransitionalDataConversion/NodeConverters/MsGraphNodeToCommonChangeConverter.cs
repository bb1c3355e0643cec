/*
 * Turns one JSON node from a Microsoft Graph delta response into a DiffQueryCommonChange for the
 * resource set in the settings. The object type comes from that resource; GroupMembership and
 * unknown resources give no change. While the node's properties are walked, the id sets the
 * affected object, "@removed" marks a deletion, and lastModifiedDateTime becomes a candidate
 * creation time. The "members" and "memberOf" keys are skipped, and every other non-null property
 * is copied as a string. The creation time stays at the current UTC time unless the object is
 * absent from the snapshot and a modified time was parsed.
 */
using System;
using System.Diagnostics;
using Ellavan.Common.AzureApi.DiffQuery;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.Common.Services;
using Ellavan.O365.AzureAd.Snapshot;

namespace Ellavan.O365.AzureAd.DiffQuery.TransitionalDataConversion.NodeConverters
{
    public sealed class MsGraphNodeToCommonChangeConverter : INodeToCommonChangeConverter
    {
        private readonly RealTimeStorage _snapshot;
        private readonly Resource _resource;

        public MsGraphNodeToCommonChangeConverter(DiffQuerySettings diffQuerySettings, RealTimeStorage storage)
        {
            _snapshot = storage;
            _resource = diffQuerySettings.Resource;
        }

        public bool TryConvert(JsonNode node, out DiffQueryCommonChange change)
        {
            // The change is created before the null check, so the out value is never null, even
            // when the method returns false.
            change = new DiffQueryCommonChange { CreationTime = DateTime.UtcNow };
            if (node == null)
            {
                return false;
            }

            // UserMembership rows describe groups here, so they get the "Group" type just like
            // Groups.
            switch (_resource)
            {
                case Resource.Users:
                    change.AffectedObject.Type = "User";
                    break;
                case Resource.Groups:
                case Resource.UserMembership:
                    change.AffectedObject.Type = "Group";
                    break;
                case Resource.Applications:
                    change.AffectedObject.Type = "Application";
                    break;
                case Resource.GroupMembership:
                    return false;
                default:
                    Trace.TraceInformation("Unknown resource type for offline MS Graph Diff Query");
                    return false;
            }
            
            DateTime? baseCreationTime = null;
            foreach (var key in node.Properties.Keys)
            {
                if (key.EqualsOrdinalIgnoreCase("id"))
                {
                    // new Guid throws FormatException for an id that is not a GUID, and nothing
                    // here catches it.
                    change.AffectedObject.Id = new Guid(node.Properties[key].GetValue());
                }
                else if (key.EqualsOrdinalIgnoreCase("@removed"))
                {
                    change.IsDeletedProperty.PresentInChange = true;
                }
                else if (key.EqualsOrdinalIgnoreCase("lastModifiedDateTime"))
                {
                    // When parsing fails the result is null, and the creation time keeps its
                    // default.
                    var date = ConvertToDate(node.Properties[key].GetValue());
                    if (date != null)
                    {
                        //For the newly created objects - as pseudo change has been initialized with current time - they still have no record in local storage
                        baseCreationTime = date;
                    }
                }
                else
                {
                    // MsGraphNodeToLinkChangeConverter reads these membership arrays, so they are
                    // left out of the object's properties.
                    if (key.EqualsOrdinalIgnoreCase("members") || key.EqualsOrdinalIgnoreCase("memberOf"))
                    {
                        continue;
                    }

                    var propVal = node.Properties[key];
                    // Null values are left out. Atoms are stored as their value, and arrays or
                    // nested objects are stored as their ToString text.
                    switch (propVal.Type)
                    {
                        case JsonValueType.Null:
                            break;
                        case JsonValueType.Atom:
                            change.Properties.Add(key, propVal.GetValue());
                            break;
                        default:
                            change.Properties.Add(key, propVal.ToString());
                            break;
                    }
                }
            }

            // This check runs after the loop, so it works whatever order the id and
            // lastModifiedDateTime keys came in. For example, an object not yet in the snapshot
            // and modified at 10:00 UTC gets CreationTime 10:00 instead of the conversion time.
            if (baseCreationTime.HasValue && !_snapshot.Contains(change.AffectedObject.Id))
            {
                change.CreationTime = baseCreationTime.Value;
            }

            return true;
        }

        /// <summary>
        /// Returns null only for a FormatException; any other exception from the conversion
        /// propagates.
        /// </summary>
        private DateTime? ConvertToDate(string value)
        {
            try
            {
                // Convert.ToDateTime uses the current culture and returns a local-kind time, which is converted to UTC.
                return Convert.ToDateTime(value).ToUniversalTime();
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }
}
