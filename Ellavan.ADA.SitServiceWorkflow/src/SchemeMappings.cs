/*
 * Holds copies of a scheme's indexes and of a basic and an extended name-to-value map, plus a
 * merged map combining both. The copies are made once in the constructor, so later changes to the
 * passed-in collections do not reach this instance.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.SitServiceWorkflow;
using System.Collections.Generic;

internal sealed class SchemeMappings
{
    private readonly List<ObjectIndex> mIndexes = new List<ObjectIndex>();
    private readonly Dictionary<string, string> mBasicMap = new Dictionary<string, string>();
    private readonly Dictionary<string, string> mExtendedMap = new Dictionary<string, string>();
    private readonly Dictionary<string, string> mMergedMap = new Dictionary<string, string>();

    public SchemeMappings(IEnumerable<ObjectIndex> indexes, Dictionary<string, string> basicMap, Dictionary<string, string> extendedMap)
    {
        mIndexes.AddRange(indexes);
        CollectionsExtensions.ForEach<KeyValuePair<string, string>>(basicMap, pair => GetBasicMap()[pair.Key] = pair.Value);
        CollectionsExtensions.ForEach<KeyValuePair<string, string>>(extendedMap, pair => GetExtendedMap()[pair.Key] = pair.Value);
        // Extended entries are written after basic ones, so on a shared key the extended value
        // wins: basic {a: text} and extended {a: guid} give merged {a: guid}.
        CollectionsExtensions.ForEach<KeyValuePair<string, string>>(GetBasicMap(), pair => GetMergedMap()[pair.Key] = pair.Value);
        CollectionsExtensions.ForEach<KeyValuePair<string, string>>(GetExtendedMap(), pair => GetMergedMap()[pair.Key] = pair.Value);
    }

    /// <summary>
    /// The getters return the live internal collections, so edits made through them change this
    /// instance. The merged map is never rebuilt after such edits.
    /// </summary>
    public IEnumerable<ObjectIndex> GetIndexes()
    {
        return mIndexes;
    }

    public Dictionary<string, string> GetBasicMap()
    {
        return mBasicMap;
    }

    public Dictionary<string, string> GetExtendedMap()
    {
        return mExtendedMap;
    }

    public Dictionary<string, string> GetMergedMap()
    {
        return mMergedMap;
    }
}
