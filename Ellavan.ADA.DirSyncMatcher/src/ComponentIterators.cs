/*
 * Lazily wraps each of twelve match rules in a DuplicateChangeFilter sharing the same time
 * interval, building a fresh rule list on every enumeration.
 */
using System;
using System.Collections.Generic;

internal sealed class ComponentIterators
{
	public static IEnumerable<IChangeFilter> EnumerateItems(TimeSpan interval)
	{
		foreach (IChangeMatchRule rule in CreateRules())
		{
			yield return new DuplicateChangeFilter(rule, interval);
		}
	}

	private static IEnumerable<IChangeMatchRule> CreateRules()
	{
		// Filters are yielded in this list order, one per rule.
		return new List<IChangeMatchRule>
		{
			new ExtendedDetailFilter(),
			new EventPropertyMatcher(),
			new PropertyNameChangeFilter(),
			new PropNameChangeFilter(),
			new PropertyOmitMatcher(),
			new NonEventPropertyFilter(),
			new ChangeDetailMatcher(),
			new ChangeDetailsMatcher(),
			new PropertyOmitRule(),
			new ValueChangeFilter(),
			new PropertyNameRule(),
			new EventlessPropertyRule()
		};
	}
}
