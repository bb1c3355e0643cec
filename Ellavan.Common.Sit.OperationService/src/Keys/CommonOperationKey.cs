/*
 * Operation key identified by its operation name alone; equality and hashing both defer to
 * OperationKey, so two such keys match exactly when their OperationName strings are equal.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.Common.Sit.OperationService.Keys
{
    [DataContract(Name = "CommonOperationKey", Namespace = "sqla")]
    public partial class CommonOperationKey : OperationKey
    {
        /// <summary>
        /// Starts from the runtime type name, so a derived key prints its own type name rather than
        /// this one.
        /// </summary>
        public override string ToString()
        {
            return new System.Text.StringBuilder(GetType().Name)
                        .Append(":{")
                            .Append("OperationName: ").Append(OperationName).Append(';')
                        .ToString();
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
