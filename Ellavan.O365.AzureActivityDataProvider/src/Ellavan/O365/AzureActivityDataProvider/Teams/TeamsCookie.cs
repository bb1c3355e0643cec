/*
 * Holds a Guid id and a From timestamp, is serialized to raw XML bytes with no hex step, and is
 * compared by value on both fields.
 */
using System;
using System.IO;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.AzureActivityDataProvider.Teams
{
    [Serializable]
    public class TeamsCookie
    {
        private Guid _id;
        /// <summary>
        /// From starts at DateTime.MinValue and Id at Guid.Empty until they are set.
        /// </summary>
        private DateTime _from = DateTime.MinValue;

        public TeamsCookie()
        {
        }

        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public DateTime From
        {
            get { return _from; }
            set { _from = value; }
        }

        public static TeamsCookie Deserialize(byte[] cookie)
        {
            TeamsCookie result;
            var serializer = new XmlObjectSerializer<TeamsCookie>();
            using (var serializedValue = new MemoryStream(cookie))
            {
                result = serializer.Deserialize(serializedValue);
            }

            return result;
        }

        public static byte[] Serialize(TeamsCookie cookie)
        {
            byte[] result;
            var serializer = new XmlObjectSerializer<TeamsCookie>();
            using (var valueStream = new MemoryStream())
            {
                serializer.Serialize(valueStream, cookie);
                result = valueStream.ToArray();
            }

            return result;
        }

        public override bool Equals(object obj)
        {
            // Requires the exact same runtime type, so a subclass instance never equals a
            // TeamsCookie. DateTime equality compares ticks only, so values that differ only in
            // Kind are equal.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (TeamsCookie)obj;
            return Id == other.Id && From == other.From;
        }

        public override int GetHashCode()
        {
            // XOR of the two field hashes gives equal cookies equal hash codes, which matches
            // Equals.
            return Id.GetHashCode() ^ From.GetHashCode();
        }
    }
}
