#nullable enable
using System;
using System.Linq;

namespace Ellavan.Common.Services;

public class Account
{
    public const char NtAccountSeparator = '\\';
    public const char UserPrincipalNameSeparator = '@';
    private string _userName;
    private string _domain;
    private string _initialAccount;
    private AccountFormat _format;

    /// <summary>
    /// Never throws on malformed input. A name that does not parse gives the Unknown format with
    /// empty Domain and UserName, while InitialAccount keeps the input.
    /// </summary>
    public Account(string accountName)
    {
        string domain;
        string userName;
        this.SetFormat(Account.AccountFormatFromAccountName(accountName, out domain, out userName));
        this.SetDomain(domain);
        this.SetUserName(userName);
        this.SetInitialAccount(accountName);
    }

    public string UserName => this._userName;

    private void SetUserName(string userName) => this._userName = userName;

    public string Domain => this._domain;

    private void SetDomain(string domain) => this._domain = domain;

    public string InitialAccount => this._initialAccount;

    private void SetInitialAccount(string initialAccount) => this._initialAccount = initialAccount;

    public AccountFormat Format => this._format;

    private void SetFormat(AccountFormat format) => this._format = format;

    private static AccountFormat AccountFormatFromAccountName(
      string accountName,
      out string domain,
      out string userName)
    {
        string[] strArray = null;
        AccountFormat accountFormatFromAccountName = AccountFormat.Unknown;
        domain = string.Empty;
        userName = string.Empty;
        // Null or empty input stays Unknown, with empty domain and user name.
        if (!string.IsNullOrEmpty(accountName))
        {
            // The backslash is tested first, so "DOMAIN\a@b" is read as an NT account with user
            // name "a@b".
            if (accountName.Contains('\\'.ToString()))
            {
                strArray = accountName.Split(new char[1]
                {
                    '\\'
                });
                if (Account.IsValidNTAccount(strArray))
                {
                    domain = strArray[0];
                    userName = strArray[1];
                    accountFormatFromAccountName = AccountFormat.NTAccount;
                }
            }
            else if (accountName.Contains('@'.ToString()))
            {
                strArray = accountName.Split('@');
                if (Account.IsValidNTAccount(strArray))
                {
                    // In the @ form the domain is the part after the separator and the user name
                    // the part before it.
                    domain = strArray[1];
                    userName = strArray[0];
                    accountFormatFromAccountName = AccountFormat.UserPrincipleName;
                }
            }
        }
        return accountFormatFromAccountName;
    }

    public static AccountFormat IdentifyAccountFormat(string account)
    {
        return Account.AccountFormatFromAccountName(account, out string _, out string _);
    }

    private static bool IsValidNTAccount(string[] parts)
    {
        return parts != null && parts.Length == 2 && !string.IsNullOrEmpty(parts[0]) && !string.IsNullOrEmpty(parts[1]);
    }
}
