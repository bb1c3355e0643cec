/*
 * Converts the configured AIC rights mapping from permission names to Permissions enum values for
 * each mapping source. Names that do not parse are logged and dropped. A null input is logged as
 * an error and yields an empty dictionary.
 */
using Common.Logging;
using Ellavan.Spa.Common.Converter;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using System;
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Sit.Snapshot.AIC.Converters
{
    internal class AicRightsMapConverter : IConverter<Dictionary<AicRightsMappingSource, HashSet<string>>, Dictionary<AicRightsMappingSource, HashSet<Permissions>>>
    {
        private static readonly ILog Log;

        static AicRightsMapConverter()
        {
            Log = LogManager.GetCurrentClassLogger();
        }

        public Dictionary<AicRightsMappingSource, HashSet<Permissions>> Convert(Dictionary<AicRightsMappingSource, HashSet<string>> mapString)
        {
            return ConvertInternal(mapString);
        }

        private Dictionary<AicRightsMappingSource, HashSet<Permissions>> ConvertInternal(Dictionary<AicRightsMappingSource, HashSet<string>> mapString)
        {
            Dictionary<AicRightsMappingSource, HashSet<Permissions>> result = new Dictionary<AicRightsMappingSource, HashSet<Permissions>>();
            if (mapString == null)
            {
                Log.Error("AicRightsMapping convert error. Data which must contain mappings is empty");
                return result;
            }

            foreach (KeyValuePair<AicRightsMappingSource, HashSet<string>> pair in mapString)
            {
                // Every source key gets a set, so a source whose names all fail to parse maps to
                // an empty set rather than being omitted.
                result.Add(pair.Key, new HashSet<Permissions>());
                foreach (string item in pair.Value)
                {
                    // This TryParse overload is case-sensitive, and it also accepts numeric
                    // strings and comma-separated member names.
                    if (!Enum.TryParse<Permissions>(item, out var permission))
                    {
                        Log.Error("AicRightsMapping convert error. Method Enum parse error source string: " + item + " must be of Permissions type");
                    }
                    else
                    {
                        result[pair.Key].Add(permission);
                    }
                }
            }

            return result;
        }
    }
}
