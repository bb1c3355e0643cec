// Constant classes that 101's files read and that no file in the tree declares. The values are the
// plain names: the command parameters 105's clients send (ManagedObjectGuid, ScopeItemGuid,
// BatchSize, ServiceRecordCookie), Microsoft Graph property and filter names, and the Office 365
// audit operations of Microsoft Teams.

internal static class GeneralConstants
{
	public const string AgentSettingsFileName = "AgentSettings.xml";
	// The Teams scope item program (107), which AzureActivityCommandHandler starts for one scope item.
	public const string ContainerPath = "Ellavan.O365.Teams.Bootstrapper.exe";
	public const string AttribNameMonitoringPlan = "ManagedObjectGuid";
	public const string AttribNameScopeId = "ScopeItemGuid";
	public const string AttribNameBatchSize = "BatchSize";
	public const string AttribNameRequestCookie = "ServiceRecordCookie";
	public const string AttribNameFrom = "From";
	public const string NodeNameNetworkInfo = "NetworkInfo";
	public const string AttributeNameIPAddresses = "IPAddresses";
	public const string AttributeNameMacAddress = "MacAddress";
	public const string Unknown = "Unknown";
}

internal static class WorkflowComponentConstants
{
	public const string CommandElementNameNetExchangeAuditServiceResponse = "Response";
	public const string NodeNameExecutionResult = "ExecutionResult";
	public const string AttribNameWorkflowComponentStatus = "Status";
	public const string AttribNameResponseCookie = "Cookie";
	public const string AttribNameResponseMoreData = "MoreData";
}

internal static class ExecutionResultXmlTags
{
	public const string xmlTagWorkflowComponentResult = "WorkflowComponentResult";
}

internal static class ActivityItemAttributes
{
	public const string Cookie = "Cookie";
	public const string HasMoreData = "HasMoreData";
}

internal static class ACNodeName
{
	public const string Scope = "Scope";
}

internal static class ACNodeType
{
	public const string Scope = "Scope";
}

internal static class ChangeNodes
{
	public const string Who = "Who";
}

internal static class ChangeAttributes
{
	public const string WorkstationName = "WorkstationName";
	public const string UserName = "UserName";
	public const string ObjectIdOfInitiator = "ObjectIdOfInitiator";
}

internal static class CoreTransportConstants
{
	// The extension of a dump file that has been read (ExpiredDumpCleaner compares Path.GetExtension).
	public const string LastRead = ".lastread";
}

internal static class CoreConstants
{
	internal static class AzureAd
	{
		public const string OBJECT_TYPE_USER = "User";
		public const string OBJECT_TYPE_GROUP = "Group";
		public const string PROPERTYNAME_GROUPGUID = "GroupGuid";
		public const string PROPERTYNAME_MEMBERGUID = "MemberGuid";
	}
}

internal static class WellKnownAuditedObjectProperties
{
	public const string DisplayName = "DisplayName";
	public const string Description = "Description";
	public const string EmailAddress = "Mail";
	public const string InternalId = "InternalId";
}

internal static class AzureAdTeamsConstants
{
	public const string TeamInternalIdPropertyName = "InternalId";
	public const string IsPrivatePropertyName = "IsPrivate";
}

internal static class AzureAdObjectTypes
{
	public const string Team = "Team";
	public const string ClassicTeam = "ClassicTeam";
}

internal static class AzureAdGraphConstants
{
	public const string Id = "Id";
	public const string Name = "Name";
	public const string ServiceName = "ServiceName";
	public const string TeamId = "TeamId";
	public const string TeamsTemplateId = "TeamsTemplateId";
	public const string DirectoryObject = "DirectoryObject";
	public const string GroupObject = "GroupObject";
	public const string ConditionalAccessInterfaceUserSourceAnchor = "ConditionalAccessInterfaceUserSourceAnchor";
}

internal static class AzureAdGraphInitiators
{
	public const string Me = "Me";
}

internal static class TenantStandardGroups
{
	public const string DirSyncProcess = "DirSync";
	public const string EllavanProcess = "Ellavan";
}

internal static class AzureADObjectFilter
{
	// Microsoft Graph filter for the groups that are teams.
	public const string FilterForTeamsOnlyGroup = "resourceProvisioningOptions/Any(x:x eq 'Team')";
}

internal static class AzureAdAuditedEvents
{
	// Office 365 audit operations of Microsoft Teams.
	public const string CreatedTeam = "TeamCreated";
	public const string UpdatedTeam = "TeamSettingChanged";
	public const string DeletedTeam = "TeamDeleted";
	public const string AddedChannelToTeam = "ChannelAdded";
	public const string UpdatedChannelOfTeam = "ChannelSettingChanged";
	public const string DeletedChannelFromTeam = "ChannelDeleted";
	public const string AddedMemberToTeam = "MemberAdded";
	public const string UpdatedMemberOfTeam = "MemberRoleChanged";
	public const string DeletedMemberFromTeam = "MemberRemoved";
}

internal static class ActivityDataProviderResources
{
	public const string ResyncAuditRecords = "Audit records are collected again.";
	public const string UpdateSettingsLastDataCollectionTime = "Last data collection time set to {0}.";
	public const string UpdateSettingsInitialDataCollectionTime = "Initial data collection time set to {0}.";
	public const string NoActivityCollected = "No activity collected since {0}.";
	public const string ValidatePermissions = "Validating permissions.";
}
