// Ellavan.ADA.ActiveDirectory.Services.DataAccess is missing from the tree; written from its callers
// (ObjectsTableWriter): it reads the ADObject of Ellavan.ADA.Common, which 007 cannot reference (011
// references 007), so it stands here. Only the members the callers use.
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common;

namespace Ellavan.ADA.ActiveDirectory.Services.DataAccess
{
    internal static class Utils
    {
        public const string WhiteSpace = " ";
    }

    internal static class AttributeNames
    {
        public const string ADSPath = "ADsPath";
    }

    internal sealed class AdObjToCsvConverterOptions
    {
        public bool IncludeObjectGuid { get; set; } = true;

        public string[] Attributes { get; set; } = new string[0];

        /// <summary>Turns an attribute's value before it is written, by attribute name.</summary>
        public Dictionary<string, Func<string, string>> AttributeConvertCallback { get; } =
            new Dictionary<string, Func<string, string>>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Turns an AD object into CSV values: its GUID first when asked, then one value per attribute,
    /// in the order given. ADsPath is the object's path; a missing attribute gives an empty value.
    /// </summary>
    internal sealed class AdObjToCsvConverter
    {
        public AdObjToCsvConverterOptions Options { get; } = new AdObjToCsvConverterOptions();

        public string[] Convert(ADObject adObject)
        {
            List<string> values = new List<string>();
            if (adObject == null)
            {
                return values.ToArray();
            }
            if (Options.IncludeObjectGuid)
            {
                values.Add(adObject.m_guid ?? string.Empty);
            }
            foreach (string attribute in Options.Attributes)
            {
                string value = GetValue(adObject, attribute);
                Func<string, string> convert;
                if (Options.AttributeConvertCallback.TryGetValue(attribute, out convert))
                {
                    value = convert(value);
                }
                values.Add(value ?? string.Empty);
            }
            return values.ToArray();
        }

        private static string GetValue(ADObject adObject, string attribute)
        {
            if (string.Equals(attribute, AttributeNames.ADSPath, StringComparison.OrdinalIgnoreCase))
            {
                return adObject.m_strObjectPath;
            }
            ADProp property = adObject.m_arrProps?[attribute] as ADProp;
            return property?.m_value ?? string.Empty;
        }
    }
}
