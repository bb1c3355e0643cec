/*
 * Validates user accounts and recognises computer account names. ValidateUser runs the directory
 * check through AdAccountValidator. It turns failures into account warnings, keeping name-parse
 * errors apart from all other errors, then traces and rethrows. LocalValidation parses an
 * NT4-style name and passes domain, user, password and logon type through LogonRequest to
 * AccountChecker, which runs a logon and an administrator membership check.
 */
using System;
using System.Diagnostics;

namespace Ellavan.ADA.Common.Validation
{
    public class AccountUtils
    {
        /// <summary>
        /// True for a computer account: its name, bare or as DOMAIN\NAME, ends with '$'.
        /// </summary>
        public static bool IsComputerAccount(string accountName)
        {
            // Trailing whitespace is trimmed first, so "PC01$ " counts; null or empty gives false,
            // and the '$' match is ordinal.
            return !string.IsNullOrEmpty(accountName) && accountName.TrimEnd().EndsWith("$", StringComparison.Ordinal);
        }

        /// <summary>
        /// Plain holder for one logon attempt's domain, user, password and logon type; the
        /// constructor overwrites every default field value.
        /// </summary>
        internal sealed class LogonRequest
        {
            private string _domainName = string.Empty;
            private string _userName = string.Empty;
            private string _password = string.Empty;
            private NativeAPI.LogonType _logonType = NativeAPI.LogonType.LOGON32_LOGON_NETWORK;

            public LogonRequest(string domainName, string userName, string password, NativeAPI.LogonType logonType)
            {
                SetDomain(domainName);
                SetUserName(userName);
                SetPassword(password);
                SetLogonType(logonType);
            }

            public string GetDomain()
            {
                return _domainName;
            }

            public void SetDomain(string domainName)
            {
                _domainName = domainName;
            }

            public string GetUserName()
            {
                return _userName;
            }

            public void SetUserName(string userName)
            {
                _userName = userName;
            }

            public string GetPassword()
            {
                return _password;
            }

            public void SetPassword(string password)
            {
                _password = password;
            }

            public NativeAPI.LogonType GetLogonType()
            {
                return _logonType;
            }

            public void SetLogonType(NativeAPI.LogonType logonType)
            {
                _logonType = logonType;
            }
        }

        /// <summary>
        /// Unpacks the request into the four arguments of AccountChecker.CheckWrongUserAccount.
        /// </summary>
        private static void CheckWrongUserAccount(LogonRequest request)
        {
            AccountChecker.CheckWrongUserAccount(request.GetDomain(), request.GetUserName(), request.GetPassword(), request.GetLogonType());
        }

        

        public static void ValidateUser(string name, string password)
        {
            try
            {
                DomainValidation(name, password);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
                // throw; rethrows the same exception with its stack intact after the message is
                // traced.
                throw;
            }
        }

        private static void LocalValidation(string comboxTextString, string password, 
                                            NativeAPI.LogonType logonType
            )
        {
            Nt4UserNameParser parsedName = ParseUserName(comboxTextString);

            // The parser's Domain and UserName become the logon domain and user.
            CheckWrongUserAccount(new LogonRequest(parsedName.Domain, parsedName.UserName, password, logonType));
        }

        private static void DomainValidation(string comboxTextString, string password)
        {
            try
            {
                AdAccountValidator validator = new AdAccountValidator();
                validator.Validate(comboxTextString, password);
            }
            catch (Exception ex)
            {
                // parser.Parse runs outside the try in AdAccountValidator.Validate, so its
                // exception arrives here with its own type; if that type is
                // UserNameParseException, it gets the parse reason. Anything thrown during
                // directory resolution arrives wrapped in a plain Exception and gets the general
                // reason.
                AccountWarningReason reason = (ex is UserNameParseException)
                                               ? AccountWarningReason.ParseAccountIssue
                                               : AccountWarningReason.AccountGeneralIssue;

                AccountWarnings.ThrowAccountWarning(reason, ex.Message);
            }
        }

        private static Nt4UserNameParser ParseUserName(string comboxTextString)
        {
            Nt4UserNameParser userNameParser = null;
            try
            {
                userNameParser = new Nt4UserNameParser();
                userNameParser.Parse(comboxTextString);
            }
            catch (Exception ex)
            {
                // A failed parse is reported with the parse reason and the parser's message.
                AccountWarnings.ThrowAccountWarning(AccountWarningReason.ParseAccountIssue, ex.Message);
                userNameParser = null;
            }

            return userNameParser;
        }
    }
}
