/*
 * Casts ProtectionScope to DataProtectionScope by its underlying number; no range check is made,
 * so any number passes through.
 */
#nullable disable
internal static class ProtectionScopeConverter
{
    public static System.Security.Cryptography.DataProtectionScope ToDataProtectionScope(
      Ellavan.Common.Services.CryptoProviders.ProtectionScope protectionScopeEnum)
    {
        Ellavan.Common.Services.CryptoProviders.ProtectionScope protectionScope = protectionScopeEnum;
        return (System.Security.Cryptography.DataProtectionScope)protectionScope;
    }
}
