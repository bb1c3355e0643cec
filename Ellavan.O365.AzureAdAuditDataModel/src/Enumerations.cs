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

    /// <summary>
    /// 102's flags, new bits: a change held longer than the pocket lifetime, a change that the
    /// directory query found before the audit log had it, and summary data of such changes.
    /// </summary>
    TimedOut = 8,
    NotYetInAuditLog = 16,
    Summary = 32,

    /// <summary>
    /// The names 102 reads them by (the delayed-data handlers) and those of its debug provider,
    /// which sets them on the same conditions as RealTimeProvider: aliases.
    /// </summary>
    AuditCore = NotYetInAuditLog,
    SystemSummary = Summary,
    VerySlowProcessed = TimedOut,
    MergedWithObjectProcessedLater = NotYetInAuditLog,
    MergedWithSummaryData = Summary,

    /// <summary>
    /// 101's flags (Teams matching): a change known to arrive late, which its matching manager
    /// waits longer for, and a Teams change on a guest user, which TeamsRealTimeProvider marks.
    /// New bits.
    /// </summary>
    Long = 64,
    GuestCreated = 128,
}

public enum Origination
{
	AzureActiveDirectory,
	ActiveDirectory,
	MicrosoftTeams,

	/// <summary>
	/// 102's names for the same two sources: aliases.
	/// </summary>
	AzureAd = AzureActiveDirectory,
	LocalActiveDirectory = ActiveDirectory,
	OnPrem = ActiveDirectory,
	OnPremise = ActiveDirectory,

	/// <summary>
	/// 101's TeamsRealTimeProvider sorts Teams changes by these: those from the audit log
	/// (Management API) and those from MS Graph. New values (its change creator tags its own
	/// changes AzureAd).
	/// </summary>
	AuditGeneral = 3,
	MsGraph = 4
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

    /// <summary>
    /// 102's names (diff query, audit log and sign-in changes) for the actions above: aliases.
    /// NoChange is the record with no action.
    /// </summary>
    NoChange = None,
    Add = Added,
    Create = Added,
    Created = Added,
    CreateValue = Added,
    Remove = Removed,
    Delete = Removed,
    Modify = Modified,
    Update = Modified,
    ModifyProperty = Modified,
    ModifyValue = Modified,
    Success = SuccessfulLogon,
    AzureLogonSucceeded = SuccessfulLogon,
    Failed = FailedLogon,
    AzureLogonFailed = FailedLogon,

    /// <summary>
    /// An object disabled; 102's doubles comparer takes it as matching a modification. New value.
    /// </summary>
    Disable = 4,
}

public enum DetailValueType
{
	SingleValued = 0,
	MultiValued = 1,
	PropertyNameOnly = 2,

	/// <summary>
	/// 102's names for the two value counts: aliases.
	/// </summary>
	SingleValue = SingleValued,
	MultiValue = MultiValued,

	/// <summary>
	/// 102's kinds of detail with no counterpart above (its builders set the first ones, its node
	/// converter and filters branch on the others): new values.
	/// </summary>
	NotApplicable = 3,
	Simple,
	Complex,
	String,
	Numeric,
	List,
	Text,
	Value,
	SingleString,
	MultiString,
	Custom,
	Enum,
	Property,
	Resolved,
	SingleProperty,
	MultipleProperty,

	/// <summary>
	/// 101's kinds: an object detail (ChangeConverter writes its name only) and a collection
	/// detail (written with its first old and new value): new values. Its Teams change creator's
	/// role member lists are multi-valued details: an alias.
	/// </summary>
	Object,
	Collection,
	Array = MultiValued,
}
} // namespace
