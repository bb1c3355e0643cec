/*
 * Adds a reusable directory binding, optional explicit credentials and an optional per-instance
 * result cache to NameTranslator. ConvertName binds on first use through Connect, cracks a single
 * name and caches non-empty results. The handle then stays open across calls until Disconnect or
 * Dispose releases it, together with any credentials.
 */
using Ellavan.Common.Services;
using Ellavan.Common.Services.Security;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security;

namespace Ellavan.ADA.ActiveDirectory.Services
{
    public abstract class NameTranslatorBindable : NameTranslator, IDisposable
    {
        /// <summary>
        /// The domain name is passed to the bind calls as the DNS domain, with no domain controller
        /// named.
        /// </summary>
        public NameTranslatorBindable(string domainName, bool useCache)
        {
            this.domainName = domainName;
            this.useCache = useCache;
        }

        public NameTranslatorBindable(string domainName, string user, SecureString password, bool useCache)
            : this(domainName, useCache)
        {
            this.user = user;
            this.password = password;
        }

        protected Dictionary<string, string> Cache
        {
            get
            {
                if (cache == null)
                {
                    cache = new Dictionary<string, string>();
                }

                return cache;
            }
        }

        public void Connect()
        {
            uint ret;

            // Credentials are used only when both a non-empty user and a password are present;
            // otherwise the bind uses the caller's own identity.
            if (!string.IsNullOrEmpty(user) && password != null)
            {
                var account = new Account(user);

                ret = DsMakePasswordCredentials(
                        account.UserName,
                        account.Domain,
                        SecureStringServices.SecureStringToString(password),
                        out credentials);

                if (ret != 0)
                {
                    throw new Win32Exception(Convert.ToInt32(ret));
                }

                // The credentials handle stays in its field after binding and is freed only in
                // Disconnect.
                ret = DsBindWithCred(
                        null,
                        domainName,
                        credentials,
                        out handle);
            }
            else
            {
                ret = DsBind(null, domainName, out handle);
            }

            if (ret != 0)
            {
                throw new Win32Exception(Convert.ToInt32(ret));
            }
        }

        public void Disconnect()
        {
            // Each release resets its field to zero, so a second Disconnect does nothing and
            // Connect can run again.
            if (handle != IntPtr.Zero)
            {
                DsUnBind(handle);

                handle = IntPtr.Zero;
            }

            if (credentials != IntPtr.Zero)
            {
                DsFreePasswordCredentials(credentials);

                credentials = IntPtr.Zero;
            }
        }

        public void Dispose()
        {
            Disconnect();
        }

        protected string ConvertName(string name, DS_NAME_FORMAT formatOffered, DS_NAME_FORMAT formatDesired)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(EncodedStrings.al(-393290415));
            }

            if (useCache && Cache.TryGetValue(name, out var ret))
            {
                return ret;
            }

            ret = string.Empty;

            if (handle == IntPtr.Zero)
            {
                Connect();
            }

            var names = new string[] { name };
            var result = HandleDsCrackNames(handle, DS_NAME_FLAGS.DS_NAME_NO_FLAGS,
                formatOffered, formatDesired, names);

            // The item status is not read here: any non-null pName becomes the result, and a call
            // with no usable name yields an empty string.
            if (result != null)
            {
                if (result.Length != 0 && result[0].pName != null)
                {
                    ret = result[0].pName;
                }
            }

            // Empty results are never cached, so a name that failed is cracked again next time;
            // the ContainsKey check keeps Add from throwing on a duplicate key.
            if (useCache && !string.IsNullOrEmpty(ret) && !Cache.ContainsKey(name))
            {
                Cache.Add(name, ret);
            }

            return ret;
        }

        IntPtr handle = IntPtr.Zero;
        IntPtr credentials = IntPtr.Zero;
        string domainName;
        bool useCache;
        string user;
        SecureString password;
        Dictionary<string, string> cache;
    }
}
