/*
 * Persists an opaque byte cookie in a single file: Load returns null when the file is absent, Save
 * writes through FileFunctions.SetCookie, and Clear removes the file through
 * FileHelper.DeleteFileSafe.
 */
using System.IO;
using Ellavan.ADA.Common;
using Ellavan.Common.Services.IO;

namespace Ellavan.ADA.Common.DirectorySynchronization
{
    public class CookieContainer
    {
        private string cookieFile;

        public CookieContainer(string cookieFileName)
        {
            this.cookieFile = cookieFileName;
        }

        public byte[] Load()
        {
            // A missing file, or a path File.Exists cannot check such as null or empty, gives null
            // rather than an exception.
            if (!File.Exists(this.cookieFile))
            {
                return null;
            }

            return FileFunctions.GetCookie(this.cookieFile);
        }

        public void Save(byte[] cookie)
        {
            FileFunctions.SetCookie(cookie, this.cookieFile);
        }

        public void Clear()
        {
            FileHelper.DeleteFileSafe(this.cookieFile);
        }
    }
}
