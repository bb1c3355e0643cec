/*
 * Holds the fixed property tables for users and teams and answers lookups against them by object
 * type and internal name. Each PropertyMapping row gives an inner name, an optional friendly name
 * and a store flag. The writer reads the raw tables for its CSV columns, while the static helpers
 * go through case-insensitive dictionaries built from them. An object type matching neither of the
 * two fixed type strings gets a fresh empty dictionary. Every lookup on it then returns the input
 * unchanged or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.Teams.Snapshots.AzureAD
{
    internal static class MappingContainer
    {
        /// <summary>
        /// Rows whose last argument is false are still read into snapshots but report false from
        /// NeedsToBeStored and the Try helper; a null friendly name makes the inner name serve as
        /// the header.
        /// </summary>
        private static readonly IReadOnlyCollection<PropertyMapping> userMapping = new[]
        {
            new PropertyMapping(Y00Y.DecryptString(770229620), null, false),
            new PropertyMapping(Y00Y.DecryptString(770229383), Y00Y.DecryptString(770230007), false),
            new PropertyMapping(Y00Y.DecryptString(770229262), Y00Y.DecryptString(770229762), false),
            new PropertyMapping(Y00Y.DecryptString(770229768), Y00Y.DecryptString(770229787), true),
            new PropertyMapping(Y00Y.DecryptString(770230258), Y00Y.DecryptString(770229799), true),
            new PropertyMapping(Y00Y.DecryptString(770230237), Y00Y.DecryptString(770229815), true),
        };

        private static readonly IReadOnlyCollection<PropertyMapping> teamMapping = new[]
        {
            new PropertyMapping(Y00Y.DecryptString(770229620), Y00Y.DecryptString(770229815), false),
            new PropertyMapping(Y00Y.DecryptString(770229383), Y00Y.DecryptString(770230007), false),
            new PropertyMapping(Y00Y.DecryptString(770229397), Y00Y.DecryptString(770229829), true),
            new PropertyMapping(Y00Y.DecryptString(770229841), null, true),
            new PropertyMapping(Y00Y.DecryptString(770229863), null, true),
            new PropertyMapping(Y00Y.DecryptString(770230237), Y00Y.DecryptString(770229815), true),
            new PropertyMapping(Y00Y.DecryptString(770229876), Y00Y.DecryptString(770228647), true),
            new PropertyMapping(Y00Y.DecryptString(770228675), Y00Y.DecryptString(770228723), true),
            new PropertyMapping(Y00Y.DecryptString(770228503), Y00Y.DecryptString(770228540), true),
            new PropertyMapping(Y00Y.DecryptString(770228566), Y00Y.DecryptString(770228606), true),
            new PropertyMapping(Y00Y.DecryptString(770228382), Y00Y.DecryptString(770228431), true),
            new PropertyMapping(Y00Y.DecryptString(770228463), Y00Y.DecryptString(770228262), true),
            new PropertyMapping(Y00Y.DecryptString(770228296), Y00Y.DecryptString(770228344), true),
            new PropertyMapping(Y00Y.DecryptString(770229143), Y00Y.DecryptString(770229185), true),
            new PropertyMapping(Y00Y.DecryptString(770229214), Y00Y.DecryptString(770229007), true),
            new PropertyMapping(Y00Y.DecryptString(770229050), Y00Y.DecryptString(770229092), true),
            new PropertyMapping(Y00Y.DecryptString(770228879), Y00Y.DecryptString(770228919), true),
        };

        /// <summary>
        /// Static fields initialize in declaration order, so these dictionaries must stay below the
        /// tables they are built from. Keys ignore case, and two rows whose inner names differ only
        /// by case would make ToDictionary throw during type initialization.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, PropertyMapping> userMappingFromInnerName = userMapping.ToDictionary(_ => _.InnerName, _ => _, StringComparer.OrdinalIgnoreCase);
        private static readonly IReadOnlyDictionary<string, PropertyMapping> teamMappingFromInnerName = teamMapping.ToDictionary(_ => _.InnerName, _ => _, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Only one team property has a value transform, and it returns the string unchanged.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, Func<string, string>> releaseType = new Dictionary<string, Func<string, string>>(StringComparer.OrdinalIgnoreCase)
        {
            { Y00Y.DecryptString(770229863), _ => _ },
        };

        public static IReadOnlyCollection<PropertyMapping> UserMapping => userMapping;

        public static IReadOnlyCollection<PropertyMapping> TeamMapping => teamMapping;

        private static IReadOnlyDictionary<string, PropertyMapping> GetUserMappingByInnerName()
        {
            return userMappingFromInnerName;
        }

        private static IReadOnlyDictionary<string, PropertyMapping> GetTeamMappingByInnerName()
        {
            return teamMappingFromInnerName;
        }

        private static IReadOnlyDictionary<string, Func<string, string>> GetReleaseType()
        {
            return releaseType;
        }

        /// <summary>
        /// Gives the friendly name for a known property, otherwise the name as passed, e.g. an
        /// unknown name "x" comes back as "x".
        /// </summary>
        public static string FormatProperty(string objectType, string name)
        {
            if (GetMappingForType(objectType).TryGetValue(name, out var mapping))
            {
                return mapping.FriendlyName;
            }

            return name;
        }

        public static bool NeedsToBeStored(string objectType, string name)
        {
            return GetMappingForType(objectType).TryGetValue(name, out var mapping) && mapping.StoreToProperties;
        }

        /// <summary>
        /// Does both checks above with a single lookup; friendlyName stays null whenever false is
        /// returned.
        /// </summary>
        public static bool TryFormatPropertyIfItNeedsToBeStored(string objectType, string name, out string friendlyName)
        {
            friendlyName = null;

            if (GetMappingForType(objectType).TryGetValue(name, out var mapping) && mapping.StoreToProperties)
            {
                friendlyName = mapping.FriendlyName;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only string values of team properties listed in releaseType go through a transform;
        /// non-strings, user properties and unknown names come back as given.
        /// </summary>
        public static object FormatValue(string objectType, string propertyName, object value)
        {
            var mapping = GetMappingForValue(objectType);
            if (value is string stringValue)
            {
                if (mapping.TryGetValue(propertyName, out var map))
                {
                    return map(stringValue);
                }
            }
            return value;
        }

        /// <summary>
        /// The == comparison here is ordinal and case-sensitive, unlike the case-insensitive name
        /// keys.
        /// </summary>
        private static IReadOnlyDictionary<string, PropertyMapping> GetMappingForType(string objectType)
        {
            if (objectType == Y00Y.DecryptString(770229408))
            {
                return GetTeamMappingByInnerName();
            }
            if (objectType == Y00Y.DecryptString(770229286))
            {
                return GetUserMappingByInnerName();
            }

            return new Dictionary<string, PropertyMapping>();
        }

        private static IReadOnlyDictionary<string, Func<string, string>> GetMappingForValue(string objectType)
        {
            if (objectType == Y00Y.DecryptString(770229408))
            {
                return GetReleaseType();
            }
            return new Dictionary<string, Func<string, string>>();
        }
    }
}
