/*
 * Operation key scoped to a container: it pairs an operation name with a ContainerKey, and both
 * values take part in equality, hashing and the data-contract form.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Ellavan.Common.Sit.Keys;

namespace Ellavan.Common.Sit.OperationService.Keys
{
    [DataContract(Name = "ContainerOperationKey", Namespace = "sqla")]
    public class ContainerOperationKey : OperationKey
    {
        /// <summary>
        /// Backing field for ContainerKey; the private setter means it is set only by the
        /// constructor or by deserialization.
        /// </summary>
        private ContainerKey containerKey;
        public ContainerOperationKey(string operationName, ContainerKey containerKey)
            : base(operationName)
        {
            ContainerKey = containerKey;
        }

        [DataMember(Name = "ContainerKey")]
        public ContainerKey ContainerKey
        {
            get
            {
                return this.containerKey;
            }
            private set
            {
                this.containerKey = value;
            }
        }

        public override string ToString()
        {
            return new System.Text.StringBuilder(GetType().Name)
                         .Append(":{")
                         .Append("OperationName: ").Append(OperationName).Append(";").Append(" ")
                         .Append("{").Append(ContainerKey).Append(';')
                         .ToString();
        }

        public override bool Equals(object obj)
        {
            // Only another ContainerOperationKey can match; the base compares names, and the
            // default comparer compares container keys, treating two null keys as equal.
            ContainerOperationKey key = obj as ContainerOperationKey;

            if (key == null)
            {
                return false;
            }

            return base.Equals(obj)
                && EqualityComparer<ContainerKey>.Default.Equals(this.ContainerKey, key.ContainerKey);
        }

        public override int GetHashCode()
        {
            // Combines the base name hash with the container key hash from the same fields Equals
            // compares, so equal keys hash alike; unchecked lets the multiplication wrap instead
            // of throwing.
            return unchecked(
                (-416056717 + base.GetHashCode()) * -1521134295
                + EqualityComparer<ContainerKey>.Default.GetHashCode(this.ContainerKey)
            );
        }
    }
}
