/*
 * Answers whether a property of a given object type has a default schema entry, using a fixed
 * two-level table built in the constructor. The outer map goes from object type, either Group or
 * UserMailbox, to an inner map from property name to SchemaProperty. TryGetPropertySchema matches
 * both names without regard to case. It returns false with a null schema for empty input or for
 * any name that is not in the table.
 */
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd
{
    public class DefaultPropertySchemaProvider
    {
        /// <summary>
        /// Case-insensitive on object type; the inner maps are case-insensitive too, so lookups on
        /// both levels ignore case.
        /// </summary>
        private readonly Dictionary<string, IDictionary<string, SchemaProperty>> _respectMap = new Dictionary<string, IDictionary<string, SchemaProperty>>(System.StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// This dictionary is placed in the outer map by reference, so any change to it changes
        /// what lookups return for Group.
        /// </summary>
        Dictionary<string, SchemaProperty> _gropuPropertyValues =
            new Dictionary<string, SchemaProperty>(System.StringComparer.OrdinalIgnoreCase)
            {
                { @"IsDirSynced", new SchemaProperty(@"IsDirSynced", SchemaPropertyType.Boolean) },
                { @"IsSecurityEnabled", new SchemaProperty(@"IsSecurityEnabled", SchemaPropertyType.Boolean) },
                { @"IsDistributionList", new SchemaProperty(@"IsDistributionList", SchemaPropertyType.Boolean) },
                { @"IsMailEnabled", new SchemaProperty(@"IsMailEnabled", SchemaPropertyType.Boolean) }
            };

        private Dictionary<string, SchemaProperty> _usermailboxPropertyValues =
            new Dictionary<string, SchemaProperty>(System.StringComparer.OrdinalIgnoreCase)
            {
                { @"IsDirSynced", new SchemaProperty(@"IsDirSynced", SchemaPropertyType.Boolean) },
                { @"AccountEnabled", new SchemaProperty(@"IsDirSynced", SchemaPropertyType.Boolean) },
                { @"IsResourceAccount", new SchemaProperty(@"IsDirSynced", SchemaPropertyType.Boolean) },
                { @"IsLitigationHoldEnabled", new SchemaProperty(@"IsDirSynced", SchemaPropertyType.Boolean) },
                { @"IsMailEnabled", new SchemaProperty(@"IsDirSynced", SchemaPropertyType.Boolean) },
                { @"IsMailboxEnabled", new SchemaProperty(@"IsDirSynced", SchemaPropertyType.Boolean) },
                { @"IsMailUser", new SchemaProperty(@"IsDirSynced", SchemaPropertyType.Boolean) },
                { @"InPlaceArchiveEnabled", new SchemaProperty(@"IsDirSynced", SchemaPropertyType.Boolean) },
                { @"MacAttachmentFormat", new SchemaProperty(@"IsDirSynced", SchemaPropertyType.Boolean) }
            };

        public DefaultPropertySchemaProvider()
        {
            AddDefaultSchemaToRespectMap();
        }

        /// <summary>
        /// The empty checks come first so a null name never reaches the dictionaries, whose
        /// TryGetValue throws on a null key.
        /// </summary>
        public bool TryGetPropertySchema(
                                         string objectType,
                                         string propertyName,
                                         out SchemaProperty schemaProperty)
        {
            if (string.IsNullOrEmpty(objectType))
            {
                schemaProperty = null;
                return false;
            }

            if (string.IsNullOrEmpty(propertyName))
            {
                schemaProperty = null;
                return false;
            }

            // Example: objectType "group" with propertyName "ismailenabled" finds the Group entry
            // and returns true; objectType "User" returns false here.
            if (!_respectMap.TryGetValue(objectType, out IDictionary<string, SchemaProperty> properties))
            {
                schemaProperty = null;
                return false;
            }

            if (!properties.TryGetValue(propertyName, out SchemaProperty property))
            {
                schemaProperty = null;
                return false;
            }

            schemaProperty = property;

            return true;
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so this must run only once per instance; the
        /// constructor is its only caller.
        /// </summary>
        private void AddDefaultSchemaToRespectMap()
        {
            _respectMap.Add(@"Group", _gropuPropertyValues);
            _respectMap.Add(@"UserMailbox", _usermailboxPropertyValues);
        }
    }
}
