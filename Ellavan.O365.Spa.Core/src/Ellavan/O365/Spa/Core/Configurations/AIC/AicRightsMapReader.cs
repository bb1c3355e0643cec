/*
 * Loads an XML file whose root Mapping element holds RightsMapping entries into a map from source
 * to a set of permission names. Each entry's Source comes from an XML attribute and its names from
 * repeated Permission elements. Entries sharing a Source are merged into one set, and entries
 * whose Source is Unknown are logged and dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Common.Logging;

namespace Ellavan.O365.Spa.Core.Configurations.AIC
{
    public static class AicRightsMapReader
    {
        private static readonly ILog _logger = LogManager.GetCurrentClassLogger();
        private static readonly string _rootElementName = "Mapping";
        /// <summary>
        /// Built once and reused: a serializer constructed with an XmlRootAttribute is not cached
        /// by the framework, so creating one per call would generate a new assembly each time.
        /// </summary>
        private static readonly XmlSerializer _xmlSerializer =
            new XmlSerializer(typeof(RightsMapping[]), new XmlRootAttribute { ElementName = _rootElementName });

        /// <summary>
        /// Throws if the file cannot be opened or the XML fails to deserialize; the stream is
        /// closed either way by the using block.
        /// </summary>
        public static Dictionary<AicRightsMappingSource, HashSet<string>> ReadAicRightsMap(string fileName)
        {
            var result = new Dictionary<AicRightsMappingSource, HashSet<string>>();
            using (FileStream fs = File.OpenRead(fileName))
            {
                RightsMapping[] mapping = (RightsMapping[])_xmlSerializer.Deserialize(fs);

                for (int i = 0; i < mapping.Length; i++)
                {
                    RightsMapping map = mapping[i];
                    if (map.Source == AicRightsMappingSource.Unknown)
                    {
                        _logger.Error("RightsMapping.Unknown was skipped.");
                        continue;
                    }

                    if (!result.ContainsKey(map.Source))
                    {
                        result.Add(map.Source, new HashSet<string>());
                    }

                    // An entry with no Permission elements may deserialize with a null array, in
                    // which case it contributes no names.
                    foreach (string name in map.Permissions ?? new string[0])
                    {
                        // Duplicate names, within one entry or across entries with the same
                        // Source, collapse to a single set member.
                        if (!result[map.Source].Contains(name))
                        {
                            result[map.Source].Add(name);
                        }
                    }
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Serialization shape of one child of the Mapping root: Source as an attribute and Permissions
    /// as repeated Permission elements.
    /// </summary>
    public class RightsMapping
    {
        private AicRightsMappingSource _source;
        private string[] _permissions;

        [XmlAttribute]
        public AicRightsMappingSource Source
        {
            get { return _source; }
            set { _source = value; }
        }

        [XmlElement(ElementName = "Permission")]
        public string[] Permissions
        {
            get { return _permissions; }
            set { _permissions = value; }
        }
    }
}
