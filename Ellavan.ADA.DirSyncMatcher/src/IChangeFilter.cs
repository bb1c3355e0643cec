/*
 * Internal contract that tests one change by itself or against a set of other changes.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common;

internal interface IChangeFilter
{
    bool Matches(ADChangeElem change);

    bool MatchesAgainst(ADChangeElem change, IEnumerable<ADChangeElem> changes);
}
