/*
 * Loads a rights mapping from an XML file into a dictionary that groups permission strings by
 * source. The file's root element must be named RightsMappings and must hold an array of mappings.
 * Get reads and deserializes the file, then Convert merges entries that share a source into one
 * set and drops entries whose source is Unknown. A missing file is logged at info level and yields
 * an empty dictionary rather than an error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Common.Logging;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Configurations.AIC;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common;

internal sealed class RightsMappingProvider : IProvider<Dictionary<AicRightsMappingSource, HashSet<string>>>
{
    private static readonly ILog Log = LogManager.GetCurrentClassLogger();
    private readonly string _filePath;

    public RightsMappingProvider(string filePath)
    {
        // A null or empty path is rejected at construction, so Get never sees one.
        _filePath = Throw.IfNullOrEmptyElseReturn(filePath);
    }

    public Dictionary<AicRightsMappingSource, HashSet<string>> Get()
    {
        RightsMapping[] rightsMappings = null;
        var rightsBySource = new Dictionary<AicRightsMappingSource, HashSet<string>>();

        if (!File.Exists(_filePath))
        {
            Log.Info("Rights mapping file not found: " + _filePath);
            return rightsBySource;
        }

        using (var fileStream = File.OpenRead(_filePath))
        {
            // Deserialization errors are not caught here and propagate to the caller of Get.
            var deserializer = new XmlSerializer(typeof(RightsMapping[]),
                new XmlRootAttribute {ElementName = "RightsMappings"});
            rightsMappings = (RightsMapping[]) deserializer.Deserialize(fileStream);
            rightsBySource = Convert(rightsMappings);
        }

        return rightsBySource;
    }

    private Dictionary<AicRightsMappingSource, HashSet<string>> Convert(RightsMapping[] rightsMappings)
    {
        var result = new Dictionary<AicRightsMappingSource, HashSet<string>>();
        foreach (var mapping in rightsMappings)
        {
            if (mapping.Source == AicRightsMappingSource.Unknown)
            {
                continue;
            }

            // Mappings with the same source share one set. For example, A{x,y} and A{y,z} give
            // A{x,y,z}.
            if (!result.ContainsKey(mapping.Source))
            {
                result.Add(mapping.Source, new HashSet<string>());
            }

            foreach (var permission in mapping.Permissions)
            {
                if (!result[mapping.Source].Contains(permission))
                {
                    result[mapping.Source].Add(permission);
                }
            }
        }

        return result;
    }
}
