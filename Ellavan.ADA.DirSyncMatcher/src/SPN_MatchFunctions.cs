using System;
using System.Linq;
using Ellavan.ADA.Common;
using Ellavan.ADA.AuditDataModel;

//abstract base class for matching elements!!!
internal abstract class DetailsFilterBase : IChangeMatchRule
{
    public DetailsFilterBase(string description)
    {
        description_ = description;
    }

    /// <summary>The rules that give no description are named after their class, as NonEventPropertyFilter is.</summary>
    protected DetailsFilterBase()
        : this(null)
    {
        description_ = GetType().Name;
    }

    public abstract bool MatchesDetails(ADChangeDetails adDetell);

    public virtual bool Matches(ADChangeElem pADModifyAccountElem)
    {
        // A record is a candidate when at least one of its details passes MatchesDetails.
        return pADModifyAccountElem.arrDetails.Cast<ADChangeDetails>().Any(this.MatchesDetails);
    }

    //here we compare ADChangeElem for Reference ADChangeElem by some rule
    //each rule goes through -> foreach -> comparing with each elem
    public virtual bool MatchesDetailsAgainst(ADChangeDetails details, ADChangeElem refElem)
    {
        // Only modify events can cover a detail; the detail itself is not compared, any relevant
        // detail in the event is enough.
        if (refElem.ctChangeType != ChangeType.Modified)
            return false;
        foreach (ADChangeDetails adDef in refElem.arrDetails)
        {
            if (IsRelevant(adDef))
            {
                return true;
            }
        }
        return false;
    }

    public virtual string GetRuleName()
    {
        return description_;
    }

    protected abstract bool IsRelevant(ADChangeDetails adDef);

    private readonly string description_;
}

internal sealed class NonEventPropertyFilter : DetailsFilterBase
{
    public NonEventPropertyFilter()
        : base(nameof(NonEventPropertyFilter))
    {
    }

    public override bool MatchesDetails(ADChangeDetails adDef)
    {
        // Either the full or the short property name may carry the match, compared without case.
        if (adDef.strPropName_Full.Equals(StringResources.GetString(-1000464900), StringComparison.OrdinalIgnoreCase) ||
             adDef.strPropName.Equals(StringResources.GetString(-1000464900), StringComparison.OrdinalIgnoreCase))
        {
            // Details that already came from an event are excluded, so only directory-read values
            // get removed.
            return !(adDef.bFromEvent);
        }
        return false;
    }

    protected override bool IsRelevant(ADChangeDetails adDef)
    {
        PropertyOmitMatcher ma = new PropertyOmitMatcher();
        return ma.MatchesDetails(adDef);
    }
}
