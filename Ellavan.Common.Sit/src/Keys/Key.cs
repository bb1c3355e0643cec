/*
 * Abstract data-contract key; every concrete subclass must supply its own string form, hash code
 * and equality.
 */
using System.Runtime.Serialization;

namespace Ellavan.Common.Sit.Keys
{
    [DataContract(Name = "Key", Namespace = "sqla")]
    public abstract class Key
    {

        public abstract override string ToString();
        public abstract override int GetHashCode();
        public abstract override bool Equals(object obj);
    }
}
