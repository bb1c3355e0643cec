namespace Ellavan.Common.AzureApiHelper
{
    public class TenantUtils
    {
        public static string ExctractTenantFromUserName(string userName)
        {
            var domainSeparatorIndex = userName.IndexOf(@"@");
            // A name with no @, or with @ as its first character, is returned unchanged.
            if (domainSeparatorIndex > 0)
                return userName.Substring(domainSeparatorIndex + @"@".Length);
            return userName;
        }
    }
}
