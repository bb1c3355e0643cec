// Constant classes that 106's files read and that no file in the tree declares; the values are the
// plain names.

/// <summary>The node names of the answers (result node, Teams settings groups, members).</summary>
internal static class KnownActions
{
	public const string ItemProcessed = "ItemProcessed";
	public const string Item = "Item";
	public const string GuestSettings = "GuestSettings";
	public const string MemberSettings = "MemberSettings";
	public const string MessagingSettings = "MessagingSettings";
	public const string Members = "Members";
	public const string Owners = "Owners";
}

/// <summary>The attribute names of the answers: the team settings of Microsoft Graph and the user count.</summary>
internal static class KnownAttributes
{
	public const string Count = "EnabledUsersCount";
	public const string AllowCreateUpdateChannels = "AllowCreateUpdateChannels";
	public const string AllowDeleteChannels = "AllowDeleteChannels";
	public const string AllowAddRemoveApps = "AllowAddRemoveApps";
	public const string AllowCreatePrivateChannels = "AllowCreatePrivateChannels";
	public const string AllowCreateUpdateRemoveConnectors = "AllowCreateUpdateRemoveConnectors";
	public const string AllowCreateUpdateRemoveTabs = "AllowCreateUpdateRemoveTabs";
	public const string AllowUserEditMessages = "AllowUserEditMessages";
	public const string AllowUserDeleteMessages = "AllowUserDeleteMessages";
	public const string AllowOwnerDeleteMessages = "AllowOwnerDeleteMessages";
	public const string AllowTeamMentions = "AllowTeamMentions";
	public const string AllowChannelMentions = "AllowChannelMentions";
}

internal static class DataAccessConstants
{
	/// <summary>{0}: the error code.</summary>
	public const string CommandHandlerFunctionalExceptionMessage = "The command handler failed (code {0}).";
}

internal static class AzureADBusinessLogicTexts
{
	public const string WCFServiceInstantiated = "Service instantiated.";
	public const string ItemDuplicates_ModificationDescription = "Item duplicates";
}

internal static class NamesProvider
{
	public static string ResultNodeName()
	{
		return "Response";
	}
}

/// <summary>The arguments ScopeResultBuilder adds to the container's command line.</summary>
internal static class WorkflowComponentParameters
{
	public const string IpcEventChannel = " \"IpcEventChannel:";
	public const string QuotationMark = "\"";
}
