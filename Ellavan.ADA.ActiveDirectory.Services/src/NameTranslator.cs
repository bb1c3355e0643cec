/*
 * Base for translators that convert Active Directory names between formats through the ntdsapi
 * name-cracking API. It declares the native bind, unbind, credential and DsCrackNames entry
 * points, together with managed copies of the native enums and result structs; their values and
 * layout must match the native definitions. Subclasses obtain a bind handle and call
 * HandleDsCrackNames. That method cracks the names, copies every native result item into a managed
 * array and frees the native buffer before returning.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace Ellavan.ADA.ActiveDirectory.Services
{
    public interface INameTranslator
    {
        string ConvertName(string name);
    }

    public abstract class NameTranslator : INameTranslator
    {
        [DllImport("ntdsapi.dll", CharSet = CharSet.Auto)]
        protected static extern uint DsCrackNames(IntPtr hDS, DS_NAME_FLAGS flags, DS_NAME_FORMAT formatOffered, DS_NAME_FORMAT formatDesired, uint cNames, string[] rpNames, out IntPtr ppResult);

        [DllImport("ntdsapi.dll", CharSet = CharSet.Auto)]
        protected static extern void DsFreeNameResult(IntPtr pResult);

        [DllImport("ntdsapi.dll", CharSet = CharSet.Auto)]
        protected static extern uint DsBind(string DomainControllerName, string DnsDomainName, out IntPtr phDS);

        [DllImport("ntdsapi.dll", CharSet = CharSet.Auto)]
        protected static extern uint DsBindWithCred(string DomainControllerName, string DnsDomainName, IntPtr identity, out IntPtr phDS);

        [DllImport("ntdsapi.dll", CharSet = CharSet.Auto)]
        protected static extern uint DsFreePasswordCredentials(IntPtr identity);

        [DllImport("ntdsapi.dll", CharSet = CharSet.Auto)]
        protected static extern uint DsMakePasswordCredentials(string user, string domain, string password, out IntPtr identity);

        /// <summary>
        /// The handle is passed by value and a local copy goes by ref to the native call, so
        /// whatever that call writes back does not reach the caller; callers clear their own field
        /// afterwards.
        /// </summary>
        protected static uint DsUnBind(IntPtr phDS)
        {
            return DsUnBindNative(ref phDS);
        }

        [DllImport("ntdsapi.dll", EntryPoint = "DsUnBind", CharSet = CharSet.Auto)]
        private static extern uint DsUnBindNative(ref IntPtr phDS);

        public abstract string ConvertName(string name);

        protected enum DS_NAME_ERROR
        {
            DS_NAME_NO_ERROR = 0,
            DS_NAME_ERROR_RESOLVING = 1,
            DS_NAME_ERROR_NOT_FOUND = 2,
            DS_NAME_ERROR_NOT_UNIQUE = 3,
            DS_NAME_ERROR_NO_MAPPING = 4,
            DS_NAME_ERROR_DOMAIN_ONLY = 5,
            DS_NAME_ERROR_NO_SYNTACTICAL_MAPPING = 6,
            DS_NAME_ERROR_TRUST_REFERRAL = 7
        }

        /// <summary>
        /// PtrToStructure reads items straight from native memory, so field order and the Auto
        /// character set must match the native item and the Auto-selected entry points.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        protected struct DS_NAME_RESULT_ITEM
        {
            public DS_NAME_ERROR status;
            public string pDomain;
            public string pName;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        protected struct DS_NAME_RESULT
        {
            public uint cItems;
            /// <summary>
            /// Points at a contiguous native array of cItems result items.
            /// </summary>
            public IntPtr rItems;
        }

        [Flags]
        protected enum DS_NAME_FLAGS
        {
            DS_NAME_NO_FLAGS = 0,
            DS_NAME_FLAG_SYNTACTICAL_ONLY = 1,
            DS_NAME_FLAG_EVAL_AT_DC = 2,
            DS_NAME_FLAG_GCVERIFY = 4,
            DS_NAME_FLAG_TRUST_REFERRAL = 8
        }

        protected enum DS_NAME_FORMAT
        {
            DS_UNKNOWN_NAME = 0,
            DS_FQDN_1779_NAME = 1,
            DS_NT4_ACCOUNT_NAME = 2,
            DS_DISPLAY_NAME = 3,
            DS_UNIQUE_ID_NAME = 6,
            DS_CANONICAL_NAME = 7,
            DS_USER_PRINCIPAL_NAME = 8,
            DS_CANONICAL_NAME_EX = 9,
            DS_SERVICE_PRINCIPAL_NAME = 10,
            DS_SID_OR_SID_HISTORY_NAME = 11,
            DS_DNS_DOMAIN_NAME = 12
        }

        protected static DS_NAME_RESULT_ITEM[] HandleDsCrackNames(
            IntPtr hDS,
            DS_NAME_FLAGS flags,
            DS_NAME_FORMAT formatOffered,
            DS_NAME_FORMAT formatDesired,
            string[] names)
        {
            var ret = default(DS_NAME_RESULT_ITEM[]);
            var result = default(DS_NAME_RESULT);

            // A null names array is sent with a count of zero.
            var dwErr = DsCrackNames(hDS,
                flags,
                formatOffered,
                formatDesired,
                Convert.ToUInt32(names == null ? 0 : names.Length),
                names,
                out var ptr);

            // Throwing here, before the try, means DsFreeNameResult is not called on a failed
            // call.
            if (dwErr != 0)
            {
                throw new Win32Exception(Convert.ToInt32(dwErr));
            }

            try
            {
                result = (DS_NAME_RESULT)Marshal.PtrToStructure(ptr, typeof(DS_NAME_RESULT));
                ret = new DS_NAME_RESULT_ITEM[Convert.ToInt32(result.cItems)];
                var resultItemType = typeof(DS_NAME_RESULT_ITEM);
                var resultItemSize = Marshal.SizeOf(resultItemType);

                for (uint i = 0; i < result.cItems; i++)
                {
                    // Item i starts i item-sizes past rItems, computed in 64-bit; for example,
                    // with a 24-byte item, item 2 is read at rItems plus 48.
                    var ofs = new IntPtr(result.rItems.ToInt64() + i * resultItemSize);

                    // The marshaler copies pDomain and pName into managed strings, so the returned
                    // items stay valid after the native buffer is freed.
                    ret[i] = (DS_NAME_RESULT_ITEM)Marshal.PtrToStructure(ofs, resultItemType);
                }
            }
            finally
            {
                // Freeing in finally releases the buffer even when marshaling an item throws.
                DsFreeNameResult(ptr);
            }

            return ret;
        }
    }
}
