/*
 * Turns JSON arrays from the management API into typed objects: changed properties, mailbox item
 * details and folders, and Teams properties and members. ParseProperties hands each Key/Value node
 * to ParseProperty, which first reads an "old~~~new" value as comma-separated name=value pairs,
 * then as two bracketed whole values, and otherwise keeps one property holding the raw value. Each
 * list parser skips array entries that are not JSON nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.Common.AzureApi.JSON;
using Ellavan.Common.Services;

namespace Ellavan.O365.AzureAd.ManagementApi
{
    internal static partial class MaapiConversionHelper
    {
        /// <summary>
        /// A node missing Key or Value is dropped without error; one node can produce several
        /// properties.
        /// </summary>
        internal static IEnumerable<MaapiProperty> ParseProperties(
            IEnumerable<JsonVal> jsonProperties)
        {
            var properties = new List<MaapiProperty>();

            foreach (var jsonVal in jsonProperties)
            {
                if (jsonVal.Type != JsonValueType.Node)
                {
                    continue;
                }

                JsonNode maapiNode = jsonVal.GetNodeValue();

                string key;
                string value;
                if (maapiNode.TryGetProperty("Key", out key) && maapiNode.TryGetProperty("Value", out value))
                {
                    properties.AddRange(ParseProperty(key, value));
                }
            }

            return properties;
        }

        /// <summary>
        /// Accepts names that start with a letter and hold only letters, digits and hyphens;
        /// "Display-Name2" passes, while "2Name" or "Name_x" fails.
        /// </summary>
        private static bool IsCorrectProperty(MaapiProperty property)
        {
            if (string.IsNullOrEmpty(property.Name) || !char.IsLetter(property.Name[0]))
            {
                return false;
            }

            return
                !property.Name.Any(c => !(char.IsLetterOrDigit(c) || c == '-'));
        }

        private static IEnumerable<MaapiProperty> ParseProperty(string key, string value)
        {
            var properties = new List<MaapiProperty>();

            // With RemoveEmptyEntries, "a~~~" yields one entry and "a~~~b~~~c" yields three, so
            // only exactly two halves reach the structured paths; anything else falls through to
            // the raw fallback.
            string[] values = value.Contains("~~~") ? value.Split(new[] { "~~~" }, StringSplitOptions.RemoveEmptyEntries) : new string[0];

            if (values.Length == 2)
            {
                // Example: value "[Name=A, Title=B]~~~[Name=C]" gives Name (previous A, current C)
                // and Title (previous B), each aliased by the key.
                if (values[0].Contains(",") || values[1].Contains(","))
                {
                    string[] oldParams = values[0].Trimmed().Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                    string[] newParams = values[1].Trimmed().Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var param in oldParams)
                    {
                        var property = new MaapiAliasProperty
                        {
                            Alias = key,
                        };

                        var indexOfEquals = param.IndexOf('=');
                        // Requiring the index to be above zero skips pairs with no '=' and pairs
                        // that start with '=', since both lack a name.
                        if (indexOfEquals > 0)
                        {
                            property.Name = param.Substring(0, indexOfEquals).Trim();
                            property.PreviousValue.Add(param.Substring(indexOfEquals + 1).Trim());
                            properties.Add(property);
                        }
                    }

                    foreach (var param in newParams)
                    {
                        var name = string.Empty;
                        var indexOfEquals = param.IndexOf('=');
                        if (indexOfEquals > 0)
                        {
                            name = param.Substring(0, indexOfEquals).Trim();
                            // The search also covers names added earlier in this loop, so a name
                            // repeated on the new side collects several current values in one
                            // property.
                            MaapiProperty property = properties.FirstOrDefault(
                                p => string.Compare(p.Name, name, StringComparison.OrdinalIgnoreCase) == 0);

                            if (property == null)
                            {
                                property = new MaapiAliasProperty
                                {
                                    Alias = key, Name = name
                                };

                                properties.Add(property);
                            }

                            property.CurrentValue.Add(param.Substring(indexOfEquals + 1).Trim());
                        }
                    }

                    // One invalid name discards every pair, so the value is retried as bracketed
                    // halves or kept raw.
                    if (properties.Any(p=> IsCorrectProperty(p) == false))
                    {
                        properties.Clear();
                    }

                }

                if (!properties.Any())
                {
                    // Both halves must start with '['; the key names the single property, and the
                    // stripped halves become its previous and current values.
                    if (values[0].Trim().StartsWith("[")
                        && values[1].Trim().StartsWith("["))
                    {
                        var property = new MaapiProperty { Name = key };
                        property.CurrentValue.Add(values[1].Trimmed());
                        property.PreviousValue.Add(values[0].Trimmed());
                        properties.Add(property);
                    }
                }
            }

            if (!properties.Any())
            {
                // The fallback trims the key but stores the value unchanged.
                var property = new MaapiProperty { Name = key.Trim() };
                property.CurrentValue.Add(value);
                properties.Add(property);
            }

            return properties;
        }

        /// <summary>
        /// Each step strips only its own character, so the order matters: " [{a=1;}] " becomes
        /// "a=1;", because the ';' is still inside the '}' when TrimEnd(';') runs.
        /// </summary>
        private static string Trimmed(this string value)
        {
            return value.Trim().TrimStart('[').TrimStart('{').TrimEnd(';').TrimEnd(']').TrimEnd('}');
        }

        public static string GetTrimmedValue(this JsonVal val)
        {
            if (val == null)
            {
                throw new ArgumentNullException("val");
            }

            // Removes only Environment.NewLine sequences; a lone line break inside the text stays,
            // while those at either end are removed by Trim.
            return val.GetValue().Replace(Environment.NewLine, string.Empty) .Trim();
        }

        /// <summary>
        /// Only the Id and Path keys are read, ignoring case; a key that is not present leaves its
        /// field unset.
        /// </summary>
        internal static MailboxAuditLogFolder ParseFolder(JsonNode node)
        {
            string key = null;
            var folder = new MailboxAuditLogFolder();
            foreach (var property in node.Properties.Keys)
            {
                key = property;
                if (key.EqualsOrdinalIgnoreCase("Id"))
                {
                    folder.Id = node.Properties[key].GetValue();
                    continue;
                }

                if (key.EqualsOrdinalIgnoreCase("Path"))
                {
                    folder.Path = node.Properties[key].GetValue();
                }
            }

            return folder;
        }

        internal static AffectedItem ParseDetails(JsonNode node)
        {
            string key = null;
            var affectedItem = new AffectedItem();

            foreach (var property in node.Properties.Keys)
            {
                key = property;
                if (key.EqualsOrdinalIgnoreCase("Id"))
                {
                    affectedItem.Id = node.Properties[key].GetValue();
                    continue;
                }

                if (key.EqualsOrdinalIgnoreCase("Subject"))
                {
                    affectedItem.Subject = node.Properties[key].GetValue();
                }
                else if (key.EqualsOrdinalIgnoreCase("InternetMessageId"))
                {
                    affectedItem.InternetMessageId = node.Properties[key].GetValue();
                }
                else if (key.EqualsOrdinalIgnoreCase("IsRecord"))
                {
                    bool bValue;
                    // A missing or unparsable value leaves IsRecord false, because TryParse
                    // outputs false on failure.
                    bool.TryParse(node.Properties[key].GetValue(), out bValue);
                    affectedItem.IsRecord = bValue;
                }
                else if (key.EqualsOrdinalIgnoreCase("ParentFolder")
                    && node.Properties.TryGetValue("ParentFolder", out var val))
                {
                    // The folder's Id and Path are copied into the ParentFolder the item already
                    // holds, not assigned as a new object.
                    var folder = ParseFolder(val.GetNodeValue());
                    affectedItem.ParentFolder.Id = folder.Id;
                    affectedItem.ParentFolder.Path = folder.Path;
                }
            }

            return affectedItem;
        }

        /// <summary>
        /// Unlike ParseProperties, keeps each Key/Value pair exactly as given, with no splitting.
        /// </summary>
        internal static IEnumerable<TeamsProperty> ParseTeamsProperties(
            IEnumerable<JsonVal> jsonProperties)
        {
            var properties = new List<TeamsProperty>();

            foreach (var jsonVal in jsonProperties)
            {
                if (jsonVal.Type != JsonValueType.Node)
                {
                    continue;
                }

                JsonNode maapiNode = jsonVal.GetNodeValue();

                string key;
                string value;
                if (maapiNode.TryGetProperty("Key", out key) && maapiNode.TryGetProperty("Value", out value))
                {
                    properties.Add(
                        new TeamsProperty()
                        {
                            Key = key,
                            Value = value
                        });
                }
            }

            return properties;
        }

        internal static IEnumerable<TeamsMember> ParseTeamsMembers(
           IEnumerable<JsonVal> jsonProperties)
        {
            JsonVal nodeMaapiProperties = null;
            JsonNode maapiTemp;
            TeamsMember teamsMember;

            var properties = new List<TeamsMember>();

            foreach (var jsonVal in jsonProperties)
            {
                if (jsonVal.Type != JsonValueType.Node)
                {
                    continue;
                }

                nodeMaapiProperties = jsonVal;
                maapiTemp = nodeMaapiProperties.GetNodeValue();
                // Every node becomes a member, even one that has none of the known keys, which
                // leaves its fields at their defaults.
                teamsMember = new TeamsMember();

                foreach (string fName in maapiTemp.Properties.Keys)
                {
                    if (fName.EqualsOrdinalIgnoreCase("UPN"))
                    {
                        teamsMember.UserPrincipalName = maapiTemp.Properties[fName].GetValue();
                    }
                    else if (fName.EqualsOrdinalIgnoreCase("Role"))
                    {
                        // Enum.Parse here is case-sensitive and throws on an unknown role name,
                        // which stops parsing of the whole list.
                        teamsMember.Role = (TeamsMemberRoleType)Enum.Parse(typeof(TeamsMemberRoleType), maapiTemp.Properties[fName].GetValue());
                    }
                    else if (fName.EqualsOrdinalIgnoreCase("DisplayName"))
                    {
                        teamsMember.DisplayName = maapiTemp.Properties[fName].GetValue();
                    }
                }
                properties.Add(teamsMember);
            }

            return properties;
        }
    }
}
