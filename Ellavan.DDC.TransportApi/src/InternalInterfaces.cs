using System;
using System.Collections.Generic;

using Ellavan.DDC.API;

/// <summary>
/// Looks up integer identifiers by GUID.
/// </summary>
internal interface IIdLookup
{
    int GetIdForGuid(Guid id);
}

/// <summary>
/// Stores a mapping between GUIDs and integer identifiers.
/// </summary>
internal interface IGuidMapStore
{
    void Clear();

    Dictionary<Guid, int> GetIdMap();

    /// <summary>
    /// A snapshot is a separate copy, so later changes to the map do not affect it.
    /// </summary>
    Dictionary<Guid, int> GetIdMapSnapshot();

    /// <summary>
    /// Each GUID comes with a string and an integer.
    /// </summary>
    void LoadEntries(Dictionary<Guid, Tuple<string, int>> entries);
}

/// <summary>
/// Stores IXDEVO taxonomies.
/// </summary>
internal interface IIxdevoTaxonomyStore : IDisposable
{
    void SetTaxonomies(IEnumerable<IxdevoTaxonomy> taxonomies);

    IEnumerable<IxdevoTaxonomy> GetTaxonomies();

    /// <summary>
    /// This finds a single taxonomy by its integer identifier.
    /// </summary>
    IxdevoTaxonomy GetTaxonomy(int id);
}

/// <summary>
/// An object that can be refreshed.
/// </summary>
internal interface IRefreshable
{
    void Refresh();

    int GetTaxonomyIntegerId(int taxonomyId);
}
