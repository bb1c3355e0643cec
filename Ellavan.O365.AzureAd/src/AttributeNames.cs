/*
 * Collects attribute names as public static string fields that other code reads by name.
 */
namespace Ellavan.O365.AzureAd
{
    internal static class AttributeNames
    {
        static public string UserPrincipalName = "UserPrincipalName";
        static public string AccountEnabled = "AccountEnabled";
        static public string MailNickname = "MailNickName";
        static public string Mail = "Mail";
    }
}
