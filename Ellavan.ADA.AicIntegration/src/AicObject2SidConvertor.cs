/*
 * Builds a SID-shaped string from a Guid: the Guid's 16 bytes are read as four 32-bit unsigned
 * integers, written in decimal after "S-1-" and joined by dashes.
 */
using System;
using System.Linq;

namespace Ellavan.ADA.AicIntegration
{
    /// <summary>
    /// Converts AIC Object to SID
    /// </summary>
    internal static class AicObject2SidConvertor
    {
        public static string ConvertTo(Guid guid)
        {
            byte[] guidBytes = guid.ToByteArray();
            uint[] intFromGuid = new uint[guidBytes.Length/4];
            Buffer.BlockCopy(guidBytes, 0, intFromGuid, 0, 16);
            string sidFromGuid = string.Join("-", intFromGuid.Select(i => i.ToString()));

            return @"S-1-" + sidFromGuid;
        }
    }
}
