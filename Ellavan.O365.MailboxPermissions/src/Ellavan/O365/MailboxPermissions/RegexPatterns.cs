using System.Text.RegularExpressions;

namespace Ellavan.O365.MailboxPermissions
{
    /// <summary>
    /// Missing from the tree; written from its caller (PermissionCollectorWorkerCreator, which sorts
    /// send-as trustees into object ids and distinguished names).
    /// </summary>
    public static class RegexPatterns
    {
        public static readonly Regex ValidObjectId =
            new Regex("^[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}$");

        public static readonly Regex ValidDistinguishedName =
            new Regex("^(?:[A-Za-z][\\w-]*=(?:[^,\\\\]|\\\\.)+)(?:,[A-Za-z][\\w-]*=(?:[^,\\\\]|\\\\.)+)*$");
    }
}
