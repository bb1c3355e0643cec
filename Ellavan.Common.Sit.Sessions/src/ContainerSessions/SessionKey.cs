/*
 * Identifies a session solely by its creation time, so two keys with the same CreationTime are
 * equal and hash alike and either one can look up the other. The class is also exposed to data
 * contract serialization.
 */
namespace Ellavan.Common.Sit.Sessions.ContainerSessions
{
    using System;
    using System.Text;
    using System.Runtime.Serialization;
    using Ellavan.Common.Sit.Keys;


    [DataContract(Name = "SessionKey", Namespace = "sqla")]
    public class SessionKey : Key
    {
        private readonly DateTime creationTime;

        public SessionKey(DateTime creationTime)
        {
            this.creationTime = creationTime;
        }

        [DataMember(Name = "CreationTime")]
        public DateTime CreationTime
        {
            get
            {
                return this.creationTime;
            }
        }

        public override string ToString()
        {
            // Produces the assembly-qualified type name followed by [KeyType=CreationTime{...}],
            // with the time formatted by its ToString in the current culture.
            return
                new StringBuilder(this.GetType().AssemblyQualifiedName)
                    .Append("[KeyType=CreationTime").Append('{')
                    .Append(this.CreationTime)
                    .Append('}').Append(']')
                    .ToString();
        }

        public override bool Equals(Object obj)
        {
            // Null and any object that is not a SessionKey fall through to false. DateTime
            // equality compares ticks only, so times that differ only in Kind still match.
            var churchKey = obj as SessionKey;
            if (null != churchKey &&
                this.CreationTime == churchKey.CreationTime)
            {
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Equal keys have equal CreationTime values and therefore equal DateTime hashes, so
            // adding this fixed constant keeps GetHashCode consistent with Equals.
            var hash = 407991475;

            var creationTimeThread = this.CreationTime;
            hash = hash + creationTimeThread.GetHashCode();
            return hash;
        }

    }

}
