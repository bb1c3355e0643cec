// Part of Ellavan.DataClassification.Common, missing from the tree; written from its caller
// (072 SmartNotificationManager), which keys its notification file by a hash of the message text.
using System.Security.Cryptography;
using System.Text;

namespace Ellavan.DataClassification.Common
{
    public class Hash
    {
        /// <summary>
        /// SHA-1 of the UTF-8 text as 40 lowercase hex digits, so any text, whatever characters it
        /// holds, gives a key that is plain XML text.
        /// </summary>
        public string CreateXmlSafeHash(string value)
        {
            using (var sha1 = SHA1.Create())
            {
                var hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(value));
                var sb = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
