/*
 * Parses a string into a Guid without throwing: any exception from the Guid constructor, such as
 * for null or bad format, yields false and Guid.Empty.
 */
using System;
using Ellavan.Common.Compression;


namespace Ellavan.Common.Services
{
    public static class GuidServices
    {
        public static bool TryParse(string s, out Guid guid)
        {
            try
            {
                guid = new Guid(s);
                return true;
            }
            catch
            {
                guid = Guid.Empty;
                return false;
            }
        }
    }
}
