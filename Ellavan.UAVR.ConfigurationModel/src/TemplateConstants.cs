// Missing from the tree: the node types, attribute names and default values of the UAVR session
// and monitored-item nodes, written from their callers in this assembly.
namespace Ellavan.UAVR.ConfigurationModel
{
	public static class TemplateConstants
	{
		public const string NodeType_MonitoredItems = "MonitoredItems";
		public const string NodeType_MonitoredItem = "MonitoredItem";
		public const string AttributeName_MonitoredItem_Name = "Name";
		public const string AttributeName_MonitoredItem_Status = "Status";
		public const string AttributeName_MonitoredItem_Details = "Details";
		public const string AttributeName_MonitoredItem_LastUpdate = "LastUpdate";
		public const string AttributeName_Action_NeedAction = "NeedAction";
		public const string AttributeName_Action_RemoveId = "RemoveId";
		public const string AttributeName_Session_MaxSessionIdleTimeMs = "MaxSessionIdleTimeMs";
		public const string AttributeName_Session_OmitMaxSessionIdleTime = "OmitMaxSessionIdleTime";
		public const string AttributeName_Session_TimeOnNonVideoRecord = "TimeOnNonVideoRecord";
		public const string AttributeName_Session_VideoRecordTimeBeforeCut = "VideoRecordTimeBeforeCut";
		public const string AttributeName_Session_PathToPerUserDataFolder = "PathToPerUserDataFolder";
		public const string AttributeName_Session_FreeSpaceLimitForRemoteControlRecord = "FreeSpaceLimitForRemoteControlRecord";
		public const string AttributeName_Session_PrivacyMessageEnabled = "PrivacyMessageEnabled";
		public const string AttributeName_Session_PrivacyMessage = "PrivacyMessage";
		public const string AttributeValue_Session_PathToPerUserDataFolder = @"%LOCALAPPDATA%\Ellavan\UAVR";
		public const string AttributeValue_Session_PrivacyMessage1 = "This session is monitored and recorded.";
		public const string AttributeValue_Session_PrivacyMessage2 = "By continuing you agree to the recording.";
	}
}
