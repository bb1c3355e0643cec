/*
 * Holds the fixed names, codes and identifier that label the SharePoint Online audit product in
 * logs, services, folders and audit records.
 */
namespace Ellavan.O365.Spa.Core
{
    using System;

    public class SpoProductInfoConsts
    {
        /// <summary>
        /// The string and int constants are const, so their values are compiled into each caller
        /// and picked up only when callers are rebuilt.
        /// </summary>
        public const string AuditSystemName = "SharePoint Online";

        public const string AuditSystemNameShortering = "SPO";

        public const string ProductName = "Ellavan Auditor";

        public const string SubProductName = "Ellavan Auditor for SharePoint Online";

        public const int SpoSubProductCode = 90;

        public const string ProductLogName = "Ellavan Auditor";

        public const string ShortProductName = "SHRPO365";

        public const string AuditServiceName = "SharePoint Online Audit Service";

        public const string AuditSystemEventLogSource = "SharePoint Online Audit Service";

        public const string AppName = "Office 365";

        public const string FolderName = "SharePoint Online Auditing";

        /// <summary>
        /// Parsed from a resource string at type initialization; new Guid throws FormatException if
        /// the text is not a GUID, which fails the type's initialization.
        /// </summary>
        public static readonly Guid SpoAuditSystemId = new Guid(ResourceStrings.GetString(977377877));
    }
}
