using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security;
using System.Text;
using System.Xml.Serialization;
using sessioninterfaces;
using UAVR.Common.Logger;
using UAVR.Common.Impersonation;
using Ellavan.Common.Services.Security;

namespace Ellavan.UAVR.ConfigServer
{
    [Serializable]
    public partial class SecuredAccount
    {
        #region Properties
        public SecuredAccount(string accountName, string cleanPassword)
        {
            AccountName = accountName;
            CleanPassword = cleanPassword;
        }

        public SecuredAccount(string accountName, SecureString password)
        {
            AccountName = accountName;
            SecurePassword = password;
        }

        public string EncryptedPassword
        {
            get
            {
                return _encryptedPassword;
            }
            set
            {
                // A leading prefix marks a value protected for the current Windows user; any other
                // value goes through the older decryption and is then protected again by
                // CleanPassword.
                if (value.StartsWith(PasswordConverterPrefix))
                {
                    // Substring(1) takes the prefix to be one character.
                    _securePassword = DecryptToSecureString(value.Substring(1));
                    // The prefixed text is kept as given rather than encrypted again.
                    _encryptedPassword = value;
                }
                else
                    CleanPassword = EllaVanEncription.Decrypt(value);

            }
        }

        public string AccountName
        {
            get { return _accountName; }
            set { _accountName = value; }
        }

        [XmlIgnore]
        public string Domain
        {
            get
            {
                var parsedAccountName = AccountName.Split('\\');
                if (parsedAccountName.Length > 1)
                    return parsedAccountName[0]; 
                return string.Empty;
            }
        }

        [XmlIgnore]
        public string Username
        {
            get
            {
                // Split always returns at least one element, so the exception below is never
                // reached for a non-null name.
                var parsedAccountName = AccountName.Split('\\');
                if (parsedAccountName.Length > 1)
                    return parsedAccountName[1];
                if (parsedAccountName.Length == 1)
                    return parsedAccountName[0];
                throw new ApplicationException("An error occurred while detecting username.");
            }
        }

        [XmlIgnore]
        public SecureString SecurePassword
        {
            get { return _securePassword; }
            set
            {
                // Setting a password always rewrites the encrypted form as the prefix plus Base64
                // of the protected UTF-8 bytes.
                _encryptedPassword = PasswordConverterPrefix + EncryptSecureString(value);
                _securePassword = value;
            }
        }

        [XmlIgnore]
        public string CleanPassword
        {
            get
            {
                return SecureStringServices.SecureStringToString(_securePassword);
            }
            set
            {
                SecurePassword = SecureStringServices.StringToSecureString(value);
            }
        }

        public static bool IsValid(SecuredAccount account)
        {
            return (null != account && !string.IsNullOrEmpty(account.AccountName));
        }

        public override string ToString()
        {
            return AccountName;
        }

        #endregion

        #region Members

        private SecureString _securePassword;
        private string _encryptedPassword;
        private string _accountName;
        #endregion

        private static string EncryptSecureString(SecureString input)
        {
            IntPtr valuePtr = Marshal.SecureStringToGlobalAllocUnicode(input);
            char[] chars = null;
            byte[] bytes = null;
            try
            {
                chars = new char[input.Length];
                for (int i = 0; i < input.Length; i++)
                {
                    // Reads the UTF-16 characters two bytes at a time from the unmanaged copy.
                    chars[i] = (char)Marshal.ReadInt16(valuePtr, i * 2);
                }
                bytes = Encoding.UTF8.GetBytes(chars);
                return Convert.ToBase64String(ProtectedData.Protect(bytes, null, DataProtectionScope.CurrentUser));
            }
            finally
            {
                // The unmanaged copy and both managed buffers are cleared even when protection
                // throws.
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
                if (null != chars)
                    Array.Clear(chars, 0, chars.Length);
                if (null != bytes)
                    Array.Clear(bytes, 0, bytes.Length);

            }
        }
        private static SecureString DecryptToSecureString(string input)
        {
            char[] chars = null;
            byte[] bytes = null;
            try
            {
                // Only the same Windows user that protected the value can unprotect it; for anyone
                // else this throws.
                bytes = ProtectedData.Unprotect(Convert.FromBase64String(input), null, DataProtectionScope.CurrentUser);
                chars = Encoding.UTF8.GetChars(bytes);
                var result = new SecureString();
                foreach (char ch in chars)
                    result.AppendChar(ch);
                return result;
            }
            finally
            {
                if (null != chars)
                    Array.Clear(chars, 0, chars.Length);
                if (null != bytes)
                    Array.Clear(bytes, 0, bytes.Length);
            }
        }

    }
}
