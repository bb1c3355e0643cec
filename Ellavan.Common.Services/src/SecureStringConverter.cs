/*
 * Copies a plain string character by character into a new SecureString.
 */
using System.Security;

internal sealed class SecureStringConverter
{
    /// <summary>
    /// The result is left writable and is the caller's to dispose; an empty string yields an empty
    /// SecureString, and a null one throws at ToCharArray.
    /// </summary>
    public static SecureString ToSecureString(string value)
    {
        SecureString result = new SecureString();
        foreach (char character in value.ToCharArray())
        {
            result.AppendChar(character);
        }
        return result;
    }
}
