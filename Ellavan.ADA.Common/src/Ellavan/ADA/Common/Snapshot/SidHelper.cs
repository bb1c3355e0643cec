using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Security.Principal;


namespace Ellavan.ADA.Common.Snapshot
{
   
    public static class SidHelper
    {
        /// <summary>
        /// Converts string snapshot information representing an sid into a byte array
        /// </summary>
        /// <param name="inverseByteString">
        /// Byte storage information in the Snapshot appears inverted: the two hex digits of each byte are stored in reverse order.
        /// </param>
        public static byte[] GetSnapshotSidBytes(this string inverseByteString)
        {
            List<byte> sidManager = new List<byte>();

         
            // Expects an even length; an odd final character makes Substring throw.
            for (int i = 0; i < inverseByteString.Length; i += 2)
            {
                var hex       = inverseByteString.Substring(i, 2);
                // Swaps the two digits of each pair. For example, "1A" is read as 0xA1.
                var hexSwitch = new[] { hex[1], hex[0] };

                sidManager.Add(Byte.Parse(new string(hexSwitch), NumberStyles.AllowHexSpecifier));
            }

            return sidManager.ToArray();
        }

        public static string HexSidToString(string HexSid)
        {
            string sid = String.Empty;

            // Input containing a dash is returned unchanged, with no conversion attempted.
            if (!HexSid.Contains("-")) // if object has been deleted then the Sid will be represented by a GUID i.e. has {-} dashes in it;
                                       // Thus, we avoid this to avoid an exception
            {
                try
                {
                    int    len    = HexSid.Length / 2;
                    byte[] sid_bytes = new byte[len];

                    for(int i = 0; i < len; i++)
                    {
                        // Each byte is parsed from its two hex digits in swapped order, the same
                        // as GetSnapshotSidBytes.
                        sid_bytes[i] = byte.Parse(HexSid.Substring(i * 2 + 1, 1) + HexSid.Substring(i * 2, 1), System.Globalization.NumberStyles.HexNumber);
                    }
                    // An empty or one-character input produces no bytes and returns the empty
                    // string.
                    if (sid_bytes.Length != 0)
                    {
                        SecurityIdentifier identifier = new SecurityIdentifier(sid_bytes, 0);
                        sid = identifier.Value;
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceWarning("Conversion Error of SID into readable Sid String = {0}", e.ToString());
                    // On any parse or SID error, the raw hex is returned so the caller still gets
                    // a value.
                    sid = HexSid;
                }

             
            }
            else
            {
                sid = HexSid;
            }
            return sid;

        }
    }

}
