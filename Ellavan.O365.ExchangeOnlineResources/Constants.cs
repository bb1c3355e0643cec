namespace Ellavan.O365.ExchangeOnlineResources
{
    /// <summary>
    /// Missing from the tree; written from its callers (111's AALEventProcessing: the administrator
    /// audit log mapper, converter and property types provider). Values that are names of Exchange
    /// cmdlets and parameters, or plain separators and patterns the code's use fixes, are those
    /// values. The list-file names, texts and names whose values stand nowhere are not recreated:
    /// each key stands as text (the decoder stand-in's rule), so the lists are looked for under
    /// those names and, missing here, the mapper's warning path runs.
    /// </summary>
    public static class Constants
    {
        // Cmdlet verbs (the start of an Exchange cmdlet name) and the cmdlets handled apart.
        public const string AddPrefix = "Add-";
        public const string SetPrefix = "Set-";
        public const string RemovePrefix = "Remove-";
        public const string DisablePrefix = "Disable-";
        public const string AddMailboxPermission = "Add-MailboxPermission";
        public const string AddMailboxFolderPermission = "Add-MailboxFolderPermission";
        public const string AddRecipientPermission = "Add-RecipientPermission";

        // Cmdlet parameter names.
        public const string IdentityParName = "Identity";
        public const string PropNameTrustee = "Trustee";
        public const string AddPermission = "AddPermission";
        public const string AddPermissions = "AddPermissions";
        public const string SendAsPermission = "SendAsPermission";
        public const string ReceiveAsPermission = "ReceiveAsPermission";
        public const string EmptyPropName = "EmptyPropName";

        // Display names: words split at capitals, joined by a space (the converter splits on ' ').
        public const string CapitalChars = "[A-Z][a-z0-9]*";
        public const string sharedParam = " ";
        public const string MailFolderReplace = "MailFolderReplace";

        /// <summary>{0}: the mailbox, {1}: the rights.</summary>
        public const string MailboxAndRightsInside = "MailboxAndRightsInside {0} {1}";

        // List files beside the executing module.
        public const string OmitCmdletNamesFile = "OmitCmdletNamesFile";
        public const string OmitCmdletParamNamesFile = "OmitCmdletParamNamesFile";
        public const string PropNamesFile = "PropNamesFile";
        public const string CmdletParamToPropNamesFile = "CmdletParamToPropNamesFile";
        public const string OmitPathPattern = "OmitPathPattern";
        public const string UsersPath = "UsersPath";

        // Warnings (the exception text follows).
        public const string LoadingPropertyNamesError = "LoadingPropertyNamesError ";
        public const string LoadingEventTypesError = "LoadingEventTypesError ";
        public const string LoadingDisplayNamesError = "LoadingDisplayNamesError ";
        public const string LoadingPathPatternsError = "LoadingPathPatternsError ";
        public const string LoadingO365ServiceAccountPatternError = "LoadingO365ServiceAccountPatternError ";
        public const string UnknownActionWarning = "UnknownActionWarning ";

        /// <summary>
        /// Added for 113 (ReportingAgent): the names of the context files that list the dumps a
        /// report run has completed, one per kind of data.
        /// </summary>
        public static class FileNamesConstants
        {
            public const string CompletedAuditDumpsFilter = "CompletedAuditDumps";
            public const string CompletedAuditMailboxDumpsFilter = "CompletedAuditMailboxDumps";
        }
    }
}
