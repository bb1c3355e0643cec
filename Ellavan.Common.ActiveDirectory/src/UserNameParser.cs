using System;
using System.Linq;
using Ellavan.Common.ActiveDirectory;

internal sealed class UserNameParser
{
    #region Domain
    private string m_domain;
    #endregion

    #region Account Name
    private string m_accountName;
    #endregion

    #region Full Name
    private string m_fullName;
    #endregion

    #region Name Format
    private AccountFormat m_formatUsed;
    #endregion

    #region Constructor

    public UserNameParser(string accountString)
    {
        var format = ParseAccount(accountString, out var netbios, out var username);
        SetDomain(netbios);
        SetAccountName(username);
        // The original text is kept even when parsing fails, so NetbiosStyle can still see a stray
        // backslash.
        SetFullName(accountString);
        SetFormat(format);
    }
    #endregion

    #region Public Methods

    // How a name written as DOMAIN\user is formed: Incorrect when it holds a backslash but does
    // not split into a domain and a user.
    public enum NetbiosStyles
    {
        None,
        Correct,
        Incorrect
    }

    public NetbiosStyles NetbiosStyle
    {
        get
        {
            if (m_formatUsed == AccountFormat.NTAccount)
                return NetbiosStyles.Correct;
            // Example: "a\b\c" splits into three parts, so it is not NTAccount. It contains a
            // backslash, so it yields Incorrect, while "alice" yields None.
            return m_fullName != null && m_fullName.Contains("\\") ? NetbiosStyles.Incorrect : NetbiosStyles.None;
        }
    }

    public string User
    {
        get { return GetAccountName(); }
    }

    public string Domain
    {
        get { return GetDomain(); }
    }

    public string GetDomain()
    {
        return m_domain;
    }

    private void SetDomain(string value)
    {
        m_domain = value;
    }

    public string GetAccountName()
    {
        return m_accountName;
    }

    private void SetAccountName(string value)
    {
        m_accountName = value;
    }

    public string GetFullName()
    {
        return m_fullName;
    }

    private void SetFullName(string value)
    {
        m_fullName = value;
    }

    public AccountFormat GetFormat()
    {
        return m_formatUsed;
    }

    private void SetFormat(AccountFormat value)
    {
        m_formatUsed = value;
    }

    #endregion

    private static AccountFormat ParseAccount(string accountName, out string domain, out string username)
    {
        var access = AccountFormat.Unknown;
        domain = string.Empty;
        username = string.Empty;
        if (!string.IsNullOrEmpty(accountName))
        {
            string[] result = null;

            char c = '\\';
            // The backslash test comes first, so "DOM\svc@x" parses as NTAccount with domain "DOM"
            // and user "svc@x". A split that fails the check does not fall through to the '@'
            // branch.
            if (accountName.Contains(c.ToString())) //NTAccount
            {
                result = accountName.Split(c);
                if (IsSajAccount(result))
                {
                    domain = result[0];
                    username = result[1];
                    access = AccountFormat.NTAccount;
                }
            }
            else if (accountName.Contains('@'.ToString()))//UPN
            {
                result = accountName.Split('@');
                // Here the parts are reversed compared with the NT form. "svc@dom" gives username
                // "svc" and domain "dom".
                if (IsSajAccount(result))
                {
                    domain = result[1];
                    username = result[0];
                    access = AccountFormat.UserPrincipleName;
                }
            }
        }
        // Anything else is unknown
        return access;
    }

    /// <summary>
    /// Public shortcut that detects only the format and discards the domain and user parts.
    /// </summary>
    public static AccountFormat ParseAccount(string accountName)
    {
        var result = ParseAccount(accountName, out _, out _);
        return result;
    }

    private static bool IsSajAccount(string[] parsed)
    {
        var result =
            parsed != null &&
            parsed.Length == 2 &&
            !string.IsNullOrEmpty(parsed[0]) &&
            !string.IsNullOrEmpty(parsed[1]);
        return result;
    }
}
