/// <summary>
/// Nested static classes hold string keys whose values equal their own field names, except the
/// aliases in ErrorKeys and Messages, which reuse NodeKeys values so both groups yield identical
/// strings. Because the fields are static readonly rather than const, an alias reads the referenced
/// field when its class is initialized, so editing a NodeKeys value changes every alias pointing at
/// it.
/// </summary>
sealed class SitConstants
{
    public static class NodeStrings
    {
        public static readonly string PrimaryLabel = "PrimaryLabel";
        public static readonly string SecondaryLabel = "SecondaryLabel";

        public static class PathStrings
        {
            public static readonly string PathPrimary = "PathPrimary";
            public static readonly string PathSecondary = "PathSecondary";
            public static readonly string PathSeparator = "PathSeparator";
            public static readonly string PathRoot = "PathRoot";
            public static readonly string PathExtension = "PathExtension";

            public static class NodeKeys
            {
                public static readonly string NodeKeyOne = "NodeKeyOne";
                public static readonly string NodeKeyTwo = "NodeKeyTwo";
                public static readonly string NodeKeyThree = "NodeKeyThree";
                public static readonly string NodeKeyFour = "NodeKeyFour";
                public static readonly string NodeKeyFive = "NodeKeyFive";
            }

            public static class ErrorKeys
            {
                public static readonly string ErrorKeyOne = "ErrorKeyOne";
                /// <summary>
                /// ErrorKeyTwo has no string of its own: it equals NodeKeyFour, so it compares
                /// equal to NodeKeyFour, MessageKeyFour and ErrorMessageKeyTwo.
                /// </summary>
                public static readonly string ErrorKeyTwo = NodeKeys.NodeKeyFour;
            }
        }
    }

    public static class Messages
    {
        public static readonly string MessageTitle = "MessageTitle";
        /// <summary>
        /// SitNodeHandler hands CommandName to its base class as the subscription path, so changing
        /// this value changes what gets subscribed to.
        /// </summary>
        public static readonly string CommandName = "CommandName";
        public static readonly string MessageOne = "MessageOne";
        public static readonly string MessageTwo = "MessageTwo";
        public static readonly string MessageThree = "MessageThree";
        public static readonly string MessageFour = "MessageFour";

        public static class MessageKeys
        {
            public static readonly string MessageKeyOne = NodeStrings.PathStrings.NodeKeys.NodeKeyOne;
            public static readonly string MessageKeyTwo = NodeStrings.PathStrings.NodeKeys.NodeKeyTwo;
            public static readonly string MessageKeyThree = NodeStrings.PathStrings.NodeKeys.NodeKeyThree;
            public static readonly string MessageKeyFour = NodeStrings.PathStrings.NodeKeys.NodeKeyFour;
            public static readonly string MessageKeyFive = NodeStrings.PathStrings.NodeKeys.NodeKeyFive;
        }

        public static class ErrorMessageKeys
        {
            public static readonly string ErrorMessageKeyOne = NodeStrings.PathStrings.ErrorKeys.ErrorKeyOne;
            /// <summary>
            /// Refers to NodeKeyFour directly rather than to ErrorKeys.ErrorKeyTwo; both give the
            /// same string, but only ErrorKeyTwo would follow a change made inside ErrorKeys.
            /// </summary>
            public static readonly string ErrorMessageKeyTwo = NodeStrings.PathStrings.NodeKeys.NodeKeyFour;
        }
    }
}
