using System;

namespace Ellavan.O365.AzureAdAuditDataModel {
/// <summary>
/// These are bit flags and may be combined, for example Delayed | Expired = 5.
/// </summary>
[Flags]
public enum DelayType
{
    None = 0,

    // Group creation was delayed because AD failed to resolve SID.
    Delayed = 1,

    // Number of delayed corresponding events mutch more than SummaryDelayLimit.
    SummaryDelay = 2,

    // AD object actual state << SID creation in DB time.
    Expired = 4,
}

public enum Origination
{
	AzureActiveDirectory,
	ActiveDirectory,
	MicrosoftTeams
}

/// <summary>
/// The values are explicit and not contiguous, so existing numbers must be kept when members are
/// added.
/// </summary>
public enum ActionType
{

	/// <summary>
	/// Don't change it by yourself!!!
	/// </summary>
	None = 0,

	/// <summary>
	/// AAD object was added.
	/// </summary>
	Added = 1,

	/// <summary>
	/// AAD object was removed.
	/// </summary>
	Removed = 2,

	/// <summary>
	/// AAD object was modified.
	/// </summary>
	Modified = 3,
	Read = 7,
	Moved = 10,
	Copied = 20,
	Sent = 21,
    /// <summary>
    /// Logon results come after Read in numeric order even though they are listed last.
    /// </summary>
    SuccessfulLogon = 17,
    FailedLogon = 18,
}

public enum DetailValueType
{
	SingleValued = 0,
	MultiValued = 1,
	PropertyNameOnly = 2,
}
} // namespace
