/*
 * Internal named rule, tested against a change, against its details, or against details paired
 * with a change.
 */
using Ellavan.ADA.Common;

internal interface IChangeMatchRule
{
    string GetRuleName();

    bool Matches(ADChangeElem change);

    bool MatchesDetails(ADChangeDetails details);

    bool MatchesDetailsAgainst(ADChangeDetails details, ADChangeElem change);
}
