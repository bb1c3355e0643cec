/*
 * A marker made of a service record id and a time, turned to and from bytes with an XML serializer
 * so it can be handed out and read back later. Two cookies are equal when both fields match.
 */
using Ellavan.Common.Services.IO;
using System;
using System.IO;
using System.Xml.Serialization;

namespace Ellavan.CoreTransport.Services.Logs.Model
{
    [Serializable]
    public class ServiceRecordCookie
    {
        /// <summary>
        /// A new cookie has From at DateTime.MinValue and an empty Guid as its id until they are
        /// set.
        /// </summary>
        private DateTime _from = DateTime.MinValue;
        private Guid _serviceRecordId;

        public ServiceRecordCookie()
        {
        }

        public DateTime From
        {
            get
            {
                return _from;
            }
            set
            {
                _from = value;
            }
        }

        public Guid ServiceRecordId
        {
            get
            {
                return _serviceRecordId;
            }
            set
            {
                _serviceRecordId = value;
            }
        }

        public static ServiceRecordCookie Deserialize(byte[] cookie)
        {
            var serializer = new XmlObjectSerializer<ServiceRecordCookie>();
            // A null array makes the MemoryStream constructor throw ArgumentNullException.
            using (var stream = new MemoryStream(cookie))
            {
                return serializer.Deserialize(stream);
            }
        }

        public static byte[] Serialize(ServiceRecordCookie cookie)
        {
            var serializer = new XmlObjectSerializer<ServiceRecordCookie>();
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, cookie);
                return stream.ToArray();
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;
            var cookie = (ServiceRecordCookie)obj;
            return ServiceRecordId == cookie.ServiceRecordId && From == cookie.From;
        }

        public override int GetHashCode()
        {
            // XORs the hashes of the same two fields that Equals compares, so equal cookies always
            // hash alike.
            return ServiceRecordId.GetHashCode() ^ From.GetHashCode();
        }
    }
}
