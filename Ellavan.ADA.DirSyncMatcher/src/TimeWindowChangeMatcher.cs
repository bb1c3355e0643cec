/*
 * Base for filters that treat a change as already recorded when another change to the same thing
 * falls within a time window. The subclass's IsSameChange decides what counts as the same thing.
 * Matches screens changes by who made them, and MatchesAgainst tries each other change in turn.
 * MatchesWithinWindow checks the time distance and, for modifications, strips details the other
 * change already carries. A modification therefore matches only when none of its details are left.
 */
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.DirSyncMatcher.ChangesServices;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

internal abstract class TimeWindowChangeMatcher : IChangeFilter
{
	protected readonly TimeSpan matchWindow;

	protected readonly string targetName;

	protected readonly IChangeAccountsComparer comparer;

	protected TimeWindowChangeMatcher(string domainName, TimeSpan timeSpan)
	{
		targetName = domainName;
		matchWindow = timeSpan;
		comparer = AccountComparerBuilder.CreateComparer(targetName);
	}

	public virtual bool Matches(ADChangeElem change)
	{
		return comparer.CompareConditions(change.hWhoChanged);
	}

	/// <summary>
	/// Stops at the first other change that matches; details stripped by earlier, unmatched others
	/// stay removed from change.
	/// </summary>
	public virtual bool MatchesAgainst(ADChangeElem change, IEnumerable<ADChangeElem> others)
	{
		ADChangeElem aDChangeElem = default(ADChangeElem);
		bool result = false;
		foreach (ADChangeElem item in others)
		{
			aDChangeElem = item;
			if (MatchesWithinWindow(change, aDChangeElem))
			{
				result = true;
				break;
			}
		}
		return result;
	}

	public virtual bool MatchesWithinWindow(ADChangeElem change, ADChangeElem other)
	{
		if (!IsSameChange(change, other))
		{
			return false;
		}
		// Times with a known kind are compared in UTC, unspecified ones as stored; with a
		// five-minute window, 10:00 and 10:04 match in either order, while 10:00 and 10:06 do not.
		DateTime dateTime = ((change.when.Kind != DateTimeKind.Unspecified) ? change.when.ToUniversalTime() : change.when);
		DateTime otherTime = ((other.when.Kind != DateTimeKind.Unspecified) ? other.when.ToUniversalTime() : other.when);
		TimeSpan span = dateTime - otherTime;
		if (span.Duration() > matchWindow)
		{
			return false;
		}
		if (change.ctChangeType == ChangeType.Modified)
		{
			List<ADChangeDetails> list = new List<ADChangeDetails>();
			foreach (ADChangeDetails xDetails in change.arrDetails)
			{
				// Candidates are the other change's details whose full or short property name
				// equals this detail's, ignoring case.
				IEnumerable<ADChangeDetails> source = other.arrDetails.Cast<ADChangeDetails>().Where((ADChangeDetails candidate) => xDetails.strPropName_Full.Equals(candidate.strPropName_Full, StringComparison.OrdinalIgnoreCase) || xDetails.strPropName.Equals(candidate.strPropName, StringComparison.OrdinalIgnoreCase));
				ADChangeDetails aDChangeDetails = null;
				// Name-only details pair with name-only candidates and unknown-value details with
				// unknown-value ones; the rest need equal old and new values.
				if (xDetails.bShowOnlyPropName)
				{
					aDChangeDetails = source.FirstOrDefault((ADChangeDetails candidate) => xDetails.bShowOnlyPropName == candidate.bShowOnlyPropName);
				}
				else if (xDetails.bValuesUnknown)
				{
					aDChangeDetails = source.FirstOrDefault((ADChangeDetails candidate) => xDetails.bValuesUnknown == candidate.bValuesUnknown && !candidate.bShowOnlyPropName);
				}
				else
				{
					aDChangeDetails = source.FirstOrDefault((ADChangeDetails candidate) => xDetails.strOldVal.Equals(candidate.strOldVal, StringComparison.OrdinalIgnoreCase) && xDetails.strNewVal.Equals(candidate.strNewVal, StringComparison.OrdinalIgnoreCase) && !candidate.bShowOnlyPropName && !candidate.bValuesUnknown);
					if (aDChangeDetails == null)
					{
						// Fallback for candidate values written as canonical names: they are
						// converted to object paths before comparing, so either spelling can
						// match.
						foreach (ADChangeDetails candidate in source)
						{
							string oldValue = ADsPathDetector.IsCanonicalName(candidate.strOldVal) ? ADPathConverter.ConvertCNToObjectPath(candidate.strOldVal) : candidate.strOldVal;
							string newValue = ADsPathDetector.IsCanonicalName(candidate.strNewVal) ? ADPathConverter.ConvertCNToObjectPath(candidate.strNewVal) : candidate.strNewVal;
							if (xDetails.strOldVal.Equals(oldValue, StringComparison.OrdinalIgnoreCase) && xDetails.strNewVal.Equals(newValue, StringComparison.OrdinalIgnoreCase) && !candidate.bShowOnlyPropName && !candidate.bValuesUnknown)
							{
								aDChangeDetails = candidate;
								break;
							}
						}
					}
				}
				if (aDChangeDetails != null)
				{
					list.Add(xDetails);
				}
			}
			if (list.Count > 0)
			{
				Trace.TraceInformation(StringResources.GetString(-1000456337), change.ToString(), list.Count, other);
			}
			foreach (ADChangeDetails item in list)
			{
				Trace.TraceInformation(StringResources.GetString(-1000456389), item.ToString());
				change.arrDetails.Remove(item);
			}
			// Only a change whose details were all covered counts as a match; partial removals
			// persist and the method returns false.
			if (change.arrDetails.Count == 0)
			{
				Trace.TraceInformation(StringResources.GetString(-1000456430), change.strObjectGuid);
				return true;
			}
			return false;
		}
		// Changes other than Modified match on identity and time alone.
		Trace.TraceInformation(StringResources.GetString(-1000456279), change.ToString(), other.ToString());
		return true;
	}

	protected abstract bool IsSameChange(ADChangeElem change, ADChangeElem other);
}
