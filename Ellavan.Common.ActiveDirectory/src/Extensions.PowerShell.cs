/*
 * Copies a plain string into a new SecureString one character at a time; a null input throws.
 */
using System.Security;

internal sealed class PasswordConverter
{
    public static SecureString ToSecureString(string passord)
    {
        var securedPassword = new SecureString();
        foreach (char letter in passord.ToCharArray())
        {
            securedPassword.AppendChar(letter);
        }
        return securedPassword;
    }
}
