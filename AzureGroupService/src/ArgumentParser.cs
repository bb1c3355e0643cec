using System;
using System.Security;

/// <summary>
/// Reads switches of the form "-xVALUE", where the value follows the two-letter prefix with no
/// separator.
/// </summary>
internal sealed class ArgumentParser
{
    private string[] _arr;

    private string _defaultDomain;

    private SecureString _password;

    private string _pickedDomain;

    private string _userPrincipal;

    private bool _userSearchLevelValue = false;

    public ArgumentParser(string[] arr)
    {
        this._arr = arr;
    }

    public void Parse()
    {
        // Reset so that repeated Parse calls report help only if "-b" appears in the current
        // arguments.
        this._userSearchLevelValue = false;

        // Later occurrences of the same switch overwrite earlier ones; unrecognised items are
        // ignored.
        foreach (var item in this._arr)
        {
            // Prefix checks are ordinal and case-sensitive, unlike the exact, case-insensitive
            // "-b" test below.
            if (item.StartsWith("-c"))
            {
                // Stored in _defaultDomain, which GetUsername returns.
                this._defaultDomain = TripleDesHelper.DecryptBase64ToString(item.Substring(2));
                continue;
            }

            if (item.StartsWith("-p"))
            {
                // The decrypted text is converted into a SecureString; any failure in decryption
                // propagates out of Parse.
                this._password = SecureStringHelper.ToSecureString(TripleDesHelper.DecryptBase64ToString(item.Substring(2)));
                continue;
            }

            if (item.StartsWith("-d"))
            {
                this._pickedDomain = item.Substring(2);
                continue;
            }

            if (item.StartsWith("-u"))
            {
                this._userPrincipal = item.Substring(2);
                continue;
            }

            if (string.Compare(item, "-b", StringComparison.OrdinalIgnoreCase) == 0)
            {
                this._userSearchLevelValue = true;
                continue;
            }
        }
    }

    public string GetUsername()
    {
        return this._defaultDomain;
    }

    public SecureString GetPassword()
    {
        return this._password;
    }

    public string GetDomain()
    {
        return this._pickedDomain;
    }

    /// <summary>
    /// Returns the value given with "-u".
    /// </summary>
    public string GetTenant()
    {
        return this._userPrincipal;
    }

    public bool GetShowHelp()
    {
        return this._userSearchLevelValue;
    }
}
