// Added: the constructors of the two partial time-window rules, lost from the tree; written from
// their caller (ChangeFilterFactory): the domain and the window go to TimeWindowChangeMatcher.
using System;

internal sealed partial class ObjectGuidChangeRule
{
	public ObjectGuidChangeRule(string domainName, TimeSpan timeSpan)
		: base(domainName, timeSpan)
	{
	}
}

internal sealed partial class ObjectPathChangeRule
{
	public ObjectPathChangeRule(string domainName, TimeSpan timeSpan)
		: base(domainName, timeSpan)
	{
	}
}
