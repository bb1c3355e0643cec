namespace Ellavan.O365.Teams.Collector.SPO.Inegration
{
    // Attribute, child node and value names of the SharePoint Online activity records that the SPO
    // activity updater reshapes. Each value is its own name.

    public static class EventAttribute
    {
        public const string ActivityLabel = "ActivityLabel";
        public const string NodeType = "NodeType";
        public const string ObjectUPN = "ObjectUPN";
        public const string ObjectName = "ObjectName";
        public const string ObjectValue = "ObjectValue";
        public const string SharingTarget = "SharingTarget";
    }

    public static class ACObjectTypes
    {
        public const string ActorRecipients = "ActorRecipients";
        public const string TargetUsers = "TargetUsers";
        public const string TargetUser = "TargetUser";
    }

    public static class AttributeValues
    {
        public const string AreaUser = "User";
        public const string ActionUserResource = "UserResource";
        public const string ActionEveryoneResource = "EveryoneResource";
        public const string ActiveUserRequestAccessTo = "ActiveUserRequestAccessTo";
        public const string EveryoneRequestAccessTo = "EveryoneRequestAccessTo";
    }

    public static class ActionUsing
    {
        public const string CreateActionUsing = "CreateActionUsing";
    }
}
