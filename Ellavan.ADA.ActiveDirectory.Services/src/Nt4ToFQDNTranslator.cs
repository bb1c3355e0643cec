/*
 * Converts an NT4 account name to its canonical name and returns the part before the first '/',
 * binding with no domain controller or domain named. ConvertName uses the handle opened by Connect
 * if there is one. Otherwise it binds a temporary handle for this call alone and unbinds it in
 * finally.
 */
using System;
using System.ComponentModel;

namespace Ellavan.ADA.ActiveDirectory.Services
{
    public class Nt4ToFQDNTranslator : NameTranslator
    {
        public Nt4ToFQDNTranslator()
        {
        }

        public void Disconnect()
        {
            if (handle != IntPtr.Zero)
            {
                DsUnBind(handle);

                handle = IntPtr.Zero;
            }
        }

        public void Connect()
        {
            // Unbinding first keeps a repeated Connect from leaving the previous handle open.
            Disconnect();

            var ret = DsBind(null, null, out handle);

            if (ret != 0)
            {
                throw new Win32Exception(Convert.ToInt32(ret));
            }
        }

        public override string ConvertName(string name)
        {
            var hDS = handle;

            if (hDS == IntPtr.Zero)
            {
                var ret = DsBind(null, null, out hDS);

                if (ret != 0)
                {
                    throw new Win32Exception(Convert.ToInt32(ret));
                }
            }

            var ret1 = string.Empty;

            try
            {
                var names = new string[] { name };

                var result = HandleDsCrackNames(hDS, DS_NAME_FLAGS.DS_NAME_FLAG_TRUST_REFERRAL,
                    DS_NAME_FORMAT.DS_NT4_ACCOUNT_NAME, DS_NAME_FORMAT.DS_CANONICAL_NAME, names);

                if (result.Length != 0 && result[0].status == DS_NAME_ERROR.DS_NAME_NO_ERROR)
                {
                    ret1 = result[0].pName;

                    var index = ret1.IndexOf('/');

                    // For a canonical name such as D/Users/Ann the result is D; no slash (-1) or a
                    // leading slash (0) gives an empty string.
                    if (index <= 0)
                    {
                        ret1 = string.Empty;
                    }
                    else
                    {
                        ret1 = ret1.Substring(0, index);
                    }
                }
                else
                {
                    // Any status other than success, or no items at all, throws.
                    throw new Exception(string.Format(EncodedStrings.al(-393290458), name,
                        result.Length != 0 ? result[0].status.ToString() : EncodedStrings.al(-393290469)));
                }
            }
            finally
            {
                // Only a temporary handle differs from the field, so the handle opened by Connect
                // is kept open.
                if (handle != hDS && hDS != IntPtr.Zero)
                {
                    DsUnBind(hDS);

                    hDS = IntPtr.Zero;
                }
            }

            return ret1;
        }

        IntPtr handle = IntPtr.Zero;
    }
}
