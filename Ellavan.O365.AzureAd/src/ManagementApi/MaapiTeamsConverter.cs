/*
 * Turns the JSON content of a Teams audit subscription into MaapiTeamsEvent objects.
 * Convert(SubscriptionContent) hands the raw string to ConvertToEvents, which deserializes it into
 * nodes and maps each node through the private Convert. Afterwards it stamps every resulting event
 * with the content's TimeWritten. The private Convert walks the node's property names and copies
 * each recognized name, matched case-insensitively, into the matching event member; names that
 * match no branch are ignored.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.Common.AzureApi.ManagementApi;
using Ellavan.Common.Services;

namespace Ellavan.O365.AzureAd.ManagementApi
{
    public class MaapiTeamsConverter : IAuditLogEventConverter<MaapiTeamsEvent>
    {
        public Collection<MaapiTeamsEvent> Convert(SubscriptionContent content)
        {
            // TimeWritten is set after conversion because no JSON property feeds it; the whole
            // batch shares the single value carried by the content record.
            var converted = ConvertToEvents(content.Content);

            foreach (var teamsEvent in converted)
            {
                teamsEvent.TimeWritten = content.TimeWritten;
            }

            return converted;
        }

        public static Collection<MaapiTeamsEvent> ConvertToEvents(string s)
        {
            // Logs the full raw content at information level, so every payload passed in appears
            // in the trace output.
            Trace.TraceInformation("Content => {0}", s);

            var result = new Collection<MaapiTeamsEvent>();
            var events = JsonDeserializer.Deserialize(s);
            // One event is produced per deserialized node, in the order the deserializer returns
            // them; an exception from any single node's conversion escapes this loop, so the whole
            // batch yields no result.
            foreach (var e in events)
            {
                result.Add(Convert(e));
            }
            return result;
        }

        /// <summary>
        /// Each branch writes only its own member, so the JSON may list properties in any order.
        /// </summary>
        private static MaapiTeamsEvent Convert(JsonNode e)
        {
            var entity = new MaapiTeamsEvent();

            string propName = null;
            DateTime previousTime = new DateTime();

            foreach (var name in e.Properties.Keys)
            {
                propName = name;
                if (propName.EqualsOrdinalIgnoreCase("CreationTime"))
                {
                    // DateTime.Parse throws FormatException on an unparsable value. A string with
                    // a zone marker such as a trailing Z yields a Local-kind time converted to the
                    // local clock; a string without one yields Unspecified, which the next lines
                    // relabel as UTC without shifting it: "2021-03-01T10:00:00" stays 10:00 but
                    // becomes Kind Utc.
                    entity.TimeGenerated = DateTime.Parse(e.Properties[propName].GetValue());
                    previousTime = entity.TimeGenerated;
                    if (previousTime.Kind == DateTimeKind.Unspecified)
                        entity.TimeGenerated = DateTime.SpecifyKind(entity.TimeGenerated, DateTimeKind.Utc);
                }
                else if (propName.EqualsOrdinalIgnoreCase("Id"))
                {
                    // The Guid constructor throws on a malformed value, so one bad Id fails the
                    // record, unlike OrganizationId below.
                    entity.Id = new Guid(e.Properties[propName].GetValue());
                }
                else if (propName.EqualsOrdinalIgnoreCase("Name"))
                {
                    entity.Name = e.Properties[propName].GetValue();
                }
                else if (propName.EqualsOrdinalIgnoreCase("ObjectId"))
                {
                    entity.TeamGuid = e.Properties[propName].GetValue();
                }
                else if (propName.EqualsOrdinalIgnoreCase("UserId"))
                {
                    entity.UserId = e.Properties[propName].GetValue();
                }
                else if (propName.EqualsOrdinalIgnoreCase("Operation"))
                {
                    entity.Operation = e.Properties[propName].GetValue();
                }
                else if (propName.EqualsOrdinalIgnoreCase("OrganizationId"))
                {
                    Guid orgId;
                    // The TryParse result is ignored; an unparsable value leaves the default Guid
                    // in OrganizationId instead of failing the record.
                    Guid.TryParse(e.Properties[propName].GetValue(), out orgId);
                    entity.OrganizationId = orgId;
                }
                else if (propName.EqualsOrdinalIgnoreCase("AddonGuid"))
                {
                    entity.AddOnGuid = e.Properties[propName].GetValue();
                }
                else if (propName.EqualsOrdinalIgnoreCase("AddonName"))
                {
                    entity.AddOnName = e.Properties[propName].GetValue();
                }
                else if (propName.EqualsOrdinalIgnoreCase("AddonType"))
                {
                    TeamsAddOnType addOnType;
                    // Names match case-insensitively. Enum.TryParse also accepts numeric strings,
                    // so IsDefined is needed as well: "999" parses to value 999 but maps to
                    // TeamsAddOnType.Unknown.
                    entity.AddOnType = Enum.TryParse(e.Properties[propName].GetValue(), true, out addOnType) && Enum.IsDefined(typeof(TeamsAddOnType), addOnType)
                            ? addOnType
                            : TeamsAddOnType.Unknown;
                }
                else if (propName.EqualsOrdinalIgnoreCase("ChannelGuid"))
                {
                    entity.ChannelGuid = e.Properties[propName].GetValue();
                }
                else if (propName.EqualsOrdinalIgnoreCase("ChannelName"))
                {
                    entity.ChannelName = e.Properties[propName].GetValue();
                }
                else if (propName.EqualsOrdinalIgnoreCase("MessageId"))
                {
                    entity.MessageId = e.Properties[propName].GetValue();
                }
                else if (propName.EqualsOrdinalIgnoreCase("MessageURLs"))
                {
                    entity.MessageURLs = e.Properties[propName].GetValue();
                }
                else if (propName.EqualsOrdinalIgnoreCase("RecordType"))
                {
                    AuditLogRecordType recordType;
                    // Same guard as AddonType: numeric strings outside the enum map to Unknown.
                    entity.RecordType = Enum.TryParse(e.Properties[propName].GetValue(), true, out recordType) && Enum.IsDefined(typeof(AuditLogRecordType), recordType)
                            ? recordType
                            : AuditLogRecordType.Unknown;
                }
                else if (propName.EqualsOrdinalIgnoreCase("UserKey"))
                {
                    entity.UserKey = e.Properties[propName].GetValue();
                }
                else if (propName.EqualsOrdinalIgnoreCase("UserType"))
                {
                    // Unlike AddonType and RecordType, this parse is case-sensitive and has no
                    // fallback: an unmatched name throws ArgumentException and aborts the whole
                    // batch, while an undefined number such as "42" is accepted and cast as is.
                    entity.UserType = (UserType)Enum.Parse(typeof(UserType), e.Properties[propName].GetValue());
                }
                else if (propName.EqualsOrdinalIgnoreCase("Workload"))
                {
                    entity.Workload = e.Properties[propName].GetValue();
                }
                else if (propName.EqualsOrdinalIgnoreCase("NewValue"))
                {
                    entity.NewValue = e.Properties[propName].GetValue();
                }
                else if (propName.EqualsOrdinalIgnoreCase("OldValue"))
                {
                    entity.OldValue = e.Properties[propName].GetValue();
                }
                else if (propName.EqualsOrdinalIgnoreCase("SubscriptionId"))
                {
                    entity.SubscriptionId = e.Properties[propName].GetValue();
                }
                else if (propName.EqualsOrdinalIgnoreCase("TabType"))
                {
                    entity.TabType = e.Properties[propName].GetValue();
                }
                else if (propName.EqualsOrdinalIgnoreCase("TeamName"))
                {
                    entity.TeamName = e.Properties[propName].GetValue();
                }
                else if (propName.EqualsOrdinalIgnoreCase("ExtendedProperties"))
                {
                    JsonVal jsonArr;
                    // The property is read again by its exact spelling, and the parsed items are
                    // appended through MaapiConversionHelper to the list the event already holds
                    // rather than replacing it.
                    if (e.Properties.TryGetValue("ExtendedProperties", out jsonArr))
                    {
                        entity.ExtraProperties.AddRange(MaapiConversionHelper.ParseTeamsProperties(jsonArr.GetValues()));
                    }
                }
                else if (propName.EqualsOrdinalIgnoreCase("ClientIPAddress"))
                {
                    entity.ClientIpAddress = e.Properties[propName].GetValue();
                }
                // teams unique fields
                else if (propName.EqualsOrdinalIgnoreCase("Members"))
                {
                    JsonVal jsonArr;
                    // Members follows the same pattern as ExtendedProperties: the parsed members
                    // are appended to the existing list, so nothing is added when the lookup
                    // fails.
                    if (e.Properties.TryGetValue("Members", out jsonArr))
                    {
                        entity.Members.AddRange(MaapiConversionHelper.ParseTeamsMembers(jsonArr.GetValues()));
                    }
                }
            }

            return entity;
        }
    }
}
