/*
 * Holds two opaque byte arrays and converts the whole object to and from a hex string of its XML
 * serialization.
 */
using System;
using System.IO;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Text;

namespace Ellavan.O365.AzureActivityDataProvider.Teams
{
    [Serializable]
    public class TeamsCommonCookie
    {
        private byte[] _teamsCookie;
        private byte[] _serviceRecordCookie;

        public byte[] TeamsCookie
        {
            get { return _teamsCookie; }
            set { _teamsCookie = value; }
        }

        public byte[] ServiceRecordCookie
        {
            get { return _serviceRecordCookie; }
            set { _serviceRecordCookie = value; }
        }

        public static TeamsCommonCookie Deserialize(string cookie)
        {
            TeamsCommonCookie result;
            var serializer = new XmlObjectSerializer<TeamsCommonCookie>();
            // Reverses Serialize: the hex text is turned back into bytes and read as XML, so a
            // string from Serialize round-trips to an object with equal byte arrays.
            using (var serializedValue = new MemoryStream(StringUtils.HexStringToByteArray(cookie)))
            {
                result = serializer.Deserialize(serializedValue);
            }

            return result;
        }

        public static string Serialize(TeamsCommonCookie cookie)
        {
            string result;
            var serializer = new XmlObjectSerializer<TeamsCommonCookie>();
            using (var valueStream = new MemoryStream())
            {
                // The XML is written fully into memory and the whole buffer is then hex-encoded,
                // so the string is the text form of exactly the serialized bytes.
                serializer.Serialize(valueStream, cookie);
                result = StringUtils.ToHexString(valueStream.ToArray());
            }

            return result;
        }
    }
}
