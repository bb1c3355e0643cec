/*
 * Turns the binary SecurityDescriptor property of a PSObject into an SDDL string. The byte array
 * is searched for a fixed test pattern, and the bytes from that offset onward are parsed as a raw
 * security descriptor. Its full SDDL form is then returned. Parse failures are traced with the
 * data in hex and reported as false rather than thrown.
 */
using System;
using System.Diagnostics;
using System.Management.Automation;
using Ellavan.ADA.ExchangeServer.PowershellDataConverter;
using System.Security.AccessControl;
using System.Text;

namespace Ellavan.ADA.ExchangeServer.ExchangeSecurityDescriptor
{
    public class SecurityDescriptorParser
    {
        /// <summary>
        /// Marker whose position in the data is taken as the start of the descriptor.
        /// </summary>
        private static readonly byte[] SecurityDescriptorTestPattern = new byte[] { 1, 0, 4 };
        
        public static bool TryParse(PSObject psObject, out string sddl)
        {
            if(psObject == null)
            {
                sddl = null;
                return false;
            }

            // A missing value, or a value that is not a byte array, gives false with a null sddl.
            var data = psObject.Properties["SecurityDescriptor"].Value as byte [];
            if (data == null)
            {
                sddl = null;
                return false;
            }
            return TryParse(data, out sddl);
        }

        public static bool TryParse(byte[] data, out string sddl)
        {
            sddl = null;
            try
            {
                int sdIndex;

                // A negative index from the search means the pattern was not found.
                if ((sdIndex = DataExtractor.LookStringInByteArray(SecurityDescriptorTestPattern, data, 1)) < 0)
                {
                    Trace.TraceError("exchange security descriptor doesn't match pattern!" + ByteToHec(data) + " decoding will be skipped");
                    return false;
                }
                else
                {
                    // Matches earlier than offset 8 are rejected as well; for example, a match at
                    // 12 in 40 bytes copies bytes 12 to 39 into a 28-byte array.
                    if (sdIndex >= 8)
                    {
                        byte[] sdData = new byte[data.Length - sdIndex];
                        Array.Copy(data, sdIndex, sdData, 0, data.Length - sdIndex);
                        string hecString = ByteToHec(sdData);
                        RawSecurityDescriptor rsd;
                        try
                        {
                            rsd = new RawSecurityDescriptor(sdData, 0);
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceError("Byte array [" + hecString + ". Exception :" + ex.ToString());
                            return false;
                        }
                        // AccessControlSections.All puts the owner, group, DACL and SACL into the
                        // SDDL string.
                        sddl = rsd.GetSddlForm(AccessControlSections.All);
                        RawSecurityDescriptor rsd2 = new RawSecurityDescriptor(sddl);
                        return true;
                    }
                    else
                    {
                        Trace.TraceError("exchange security descriptor doesn't match pattern!" + ByteToHec(data) + " decoding will be skipped");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("caught error during parsing security descriptor! hec data : " + ByteToHec(data) + ". Exception :" + ex.ToString());
                return false;
            }
        }

        public static string ByteToHec(byte[] byte_array)
        {

            var sb = new StringBuilder(byte_array.Length / 2);
            for (int i = 0; i <= byte_array.Length - 1; i++)
            {
                // Each byte becomes two uppercase hex digits, zero-padded below 16: 10 gives 0A
                // and 255 gives FF, so the string has twice as many characters as the array has
                // bytes.
                sb.Append(byte_array[i] > 15 ? string.Format("{0:X}", byte_array[i]) : string.Format("0{0:X}", byte_array[i]));
            }

            return sb.ToString();
        }
    }
}
