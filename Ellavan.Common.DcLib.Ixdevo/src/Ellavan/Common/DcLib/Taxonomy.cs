/*
 * An immutable taxonomy value made of a name and a bit id, plus a shared comparer that treats two
 * instances as equal when both bit id and name match ordinally.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;

#endregion


namespace Ellavan.Common.DcLib
{


public class Taxonomy : ITaxonomy
{
    public Taxonomy( string name, int bitId )
    {
        name_ = name;
        bitId_ = bitId;
    }

    private readonly string name_;
    private readonly int bitId_;

    public string Name
    {
        get { return name_; }
    }

    public int BitId
    {
        get { return bitId_; }
    }
}


public class TaxonomyEqualityComparer : IEqualityComparer<Taxonomy>
{
    public static readonly TaxonomyEqualityComparer Instance = new TaxonomyEqualityComparer();

    public bool Equals(Taxonomy x, Taxonomy y)
    {
        // Ordinal comparison is case-sensitive, so (3, "Tag") and (3, "tag") differ. Both
        // arguments must be non-null, and a null name hashes as its bit id alone.
        return x.BitId == y.BitId && StringComparer.Ordinal.Equals(x.Name, y.Name);
    }

    public int GetHashCode(Taxonomy obj)
    {
        int hshc = obj.BitId.GetHashCode();
        if ( null != obj.Name )
            hshc ^= StringComparer.Ordinal.GetHashCode(obj.Name);

        return hshc;
    }
}

}
