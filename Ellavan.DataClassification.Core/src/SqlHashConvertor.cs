using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Ellavan.DataClassification.Core
{
    public static class SqlHashConvertor
    {
        /// <summary>
        /// SQL Hash parameter
        /// </summary>
        /// <returns>string</returns>
        public static string ConvertTo(IEnumerable<DataClassificationObject> dataObjects)
        {
            // Builds one SQL expression that adds the hashes of all page URLs, for example
            // "HASHBYTES(...N'a') + HASHBYTES(...N'b')"; no objects give an empty string.
            return string.Join(" + ", dataObjects.Select(x => ConvertTo(x.PageUrl)).ToArray());
        }

        public static string ConvertTo(string input)
        {
            // The converter emits an N'...' literal, so non-ASCII URLs hash as nvarchar.
            const string prefix = "HASHBYTES('SHA2_512', ";
            return $"{prefix}{SqlUnicodeConvertor.ConvertTo(input)})";
        }
    }
}
