/*
 * Abstract base holding the operation name shared by the common, container and item keys; the
 * KnownType list lets the data-contract serializer read any of the three where an OperationKey is
 * declared.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Ellavan.Common.Sit.Keys;

namespace Ellavan.Common.Sit.OperationService.Keys
{
    [KnownType(typeof(ItemOperationKey))]
    [KnownType(typeof(ContainerOperationKey))]
    [KnownType(typeof(CommonOperationKey))]
    [DataContract(Name = "OperationKey", Namespace = "sqla")]
    public abstract class OperationKey : Key
    {
        private string operationName;
        public OperationKey(string operationName)
        {
            OperationName = operationName;
        }

        [DataMember(Name = "OperationName")]
        public string OperationName
        {
            get
            {
                return this.operationName;
            }
            private set
            {
                this.operationName = value;
            }
        }

        public override bool Equals(object obj)
        {
            OperationKey key = obj as OperationKey;

            if (key == null)
            {
                return false;
            }

            // Ordinal string equality, where two null names compare equal; derived keys add their
            // own type and field checks on top.
            return OperationName == key.OperationName;
        }

        public override int GetHashCode()
        {
            // The default string comparer hashes a null name to 0, so a key without a name still
            // yields a hash.
            return -1118231629 + EqualityComparer<string>.Default.GetHashCode(this.OperationName);
        }
    }
}
