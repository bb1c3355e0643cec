/*
 * Serializable record of a host name and its priority held in the host-name cache; both properties
 * are data members, so they are written and read back with the store.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.Snapshot.AIC.Cache
{
    [Serializable]
    [DataContract]
    internal class CachedAicHost
    {
        #region properties
        [DataMember]
        public int Priority { get; set; }
        [DataMember]
        public string HostName { get; set; }
        #endregion
        public override bool Equals(object obj)
        {
            var other = obj as CachedAicHost;
            if (other is null)
            {
                return false;
            }

            // Equality also requires base.Equals, which for object compares references, together
            // with equal Priority and HostName.
            return base.Equals(other) && this.Priority == other.Priority && this.HostName == other.HostName;
        }
        public override int GetHashCode()
        {
            var hashCode = -1004824879;
            // The hash mixes the base hash with Priority and HostName; a null HostName contributes
            // zero through the default string comparer.
            hashCode = hashCode * -1521134295 + base.GetHashCode();
            hashCode = hashCode * -1521134295 + this.Priority.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.HostName);
            return hashCode;
        }
    }
}
