using System.Security;

/// <summary>
/// Missing from the tree; written from its caller (ArgumentParser, "-p").
/// </summary>
internal static class SecureStringHelper
{
    public static SecureString ToSecureString(string text)
    {
        var result = new SecureString();

        foreach (var character in text)
        {
            result.AppendChar(character);
        }

        return result;
    }
}
