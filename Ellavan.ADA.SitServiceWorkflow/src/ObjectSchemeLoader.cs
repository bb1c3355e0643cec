/*
 * Reads the object scheme file from a folder and turns it into a SchemeDefinition. It falls back
 * to a default built by SchemeDefaults whenever the file is missing, cannot be loaded or fails a
 * consistency check. A missing file is also written out from the default, so later loads find it.
 * An accepted scheme is split into table properties and typed object properties, checked again
 * together with the default aliases, and merged with them into the returned definition.
 */
using Ellavan.ADA.AicIntegration;
using Ellavan.ADA.Common;
using Ellavan.ADA.SitServiceWorkflow;
using Ellavan.Auditing.Services;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

sealed class ObjectSchemeLoader
{
    private readonly string mFolder;
    private readonly ISettingsStorage<ObjectScheme> mSchemeStorage = new SynchronizedSettingsFileStorage<ObjectScheme>(new SettingsFileStorage<ObjectScheme>(), "ObjectSchemeStorage");

    public ObjectSchemeLoader(string folder)
    {
        mFolder = folder;
    }

    public SchemeDefinition Load()
    {
        ObjectScheme scheme;
        string schemeFilePath = Path.Combine(mFolder, ADAICFiles.ADA_OBJECT_SCHEME_FILE_NAME);
        if (!File.Exists(schemeFilePath))
        {
            // The default is saved to disk first; the returned definition is then built from a
            // second, freshly built default scheme.
            Trace.TraceInformation("Scheme file '" + schemeFilePath + "' doesn't exist. Scheme will be built auto.");
            SaveScheme(SchemeDefaults.BuildScheme());
            return GetDefaultAggregatedSid();
        }

        bool loaded = mSchemeStorage.TryLoad(schemeFilePath, out scheme);

        if (!loaded)
        {
            Trace.TraceWarning("Error while loading scheme. Default scheme will be used.");
            return GetDefaultAggregatedSid();
        }

        if (!ObjectSchemeServices.CheckPropertiesConsistency(scheme.Properties))
        {
            Trace.TraceWarning("Scheme is broken. Default scheme will be used.");
            return GetDefaultAggregatedSid();
        }

        return GetAggregatedSid(scheme);
    }

    private void SaveScheme(ObjectScheme scheme)
    {
        string filePath = Path.Combine(mFolder, ADAICFiles.ADA_OBJECT_SCHEME_FILE_NAME);
        mSchemeStorage.Save(filePath, scheme);
    }

    private static SchemeDefinition GetAggregatedSid(ObjectScheme objectScheme)
    {
        SchemeDefinition scheme = CreateSchemeDefinition(objectScheme);

        // Both the property check and the index check run on default alias names and the scheme's
        // own names as one combined list.
        var poorProperties = new List<string>(SchemeDefaults.GetDefaultAliases().Keys);
        poorProperties.AddRange(scheme.GetAliases().Keys);

        if (!ObjectSchemeServices.CheckPropertiesConsistency(poorProperties))
        {
            Trace.TraceWarning("Scheme is broken. Default scheme will be used.");
            return GetDefaultAggregatedSid();
        }

        if (!ObjectSchemeServices.CheckIndexesConsistency(poorProperties, objectScheme.Indexes))
        {
            Trace.TraceWarning("Scheme indices are not consistent.");
            return GetDefaultAggregatedSid();
        }

        // Defaults go in first. Dictionary.Add throws ArgumentException if a scheme alias repeats
        // a default alias name.
        Dictionary<string, string> schemeProperties = new Dictionary<string, string>(SchemeDefaults.GetDefaultAliases());
        foreach (KeyValuePair<string, string> pair in scheme.GetAliases())
        {
            schemeProperties.Add(pair.Key, pair.Value);
        }

        // Indexes come from the loaded file, and property names come only from InTable entries.
        return new SchemeDefinition(scheme.GetPropertyNames(), objectScheme.Indexes, schemeProperties);
    }

    private static SchemeDefinition GetDefaultAggregatedSid()
    {
        SchemeDefinition scheme = CreateSchemeDefinition(SchemeDefaults.BuildScheme());

        Dictionary<string, string> schemeProperties = new Dictionary<string, string>(SchemeDefaults.GetDefaultAliases());
        foreach (KeyValuePair<string, string> pair in scheme.GetAliases())
        {
            schemeProperties.Add(pair.Key, pair.Value);
        }

        return new SchemeDefinition(scheme.GetPropertyNames(), scheme.GetIndexes(), schemeProperties);
    }

    private static SchemeDefinition CreateSchemeDefinition(ObjectScheme objectScheme)
    {
        List<string> propertyNames = new List<string>();
        Dictionary<string, string> schemeProperties = new Dictionary<string, string>();

        foreach (ObjectProperty prop in objectScheme.Properties)
        {
            // InTable properties are kept as names only. InObject properties keep a value type,
            // with an empty one becoming "text". Any other SchemeType is dropped, and a repeated
            // InObject name makes Add throw.
            if (prop.SchemeType == SchemeType.InTable)
            {
                propertyNames.Add(prop.Name);
            }
            else if (prop.SchemeType == SchemeType.InObject)
            {
                string type = string.IsNullOrEmpty(prop.ValueType) ? "text" : prop.ValueType;
                schemeProperties.Add(prop.Name, type);
            }
        }

        return new SchemeDefinition(propertyNames, objectScheme.Indexes, schemeProperties);
    }
}
