/*
 * Carries the key of one container in a message; the constructor rejects a null key, and ToString
 * renders it as "ContainerStartCollectionMessage = {ContainerKey = <key>}".
 */
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService.Messaging;
using System;
using System.Text;

namespace Ellavan.Common.Sit.Manager.Messaging
{
    public class ContainerStartCollectionMessage : Message
    {
        private readonly ContainerKey containerKey;

        /// <summary>
        /// Collect data for the container and all children
        /// </summary>
        public ContainerStartCollectionMessage(ContainerKey containerKey)
        {
            // A null key throws here, so ContainerKey never returns null.
            this.containerKey = containerKey ?? throw new ArgumentNullException("containerKey");
        }

        public ContainerKey ContainerKey
        {
            get { return containerKey; }
        }

        public override string ToString()
        {
            // The key is appended through its own ToString inside the braces.
            StringBuilder result = new StringBuilder("ContainerStartCollectionMessage = {");
            result
                .Append(nameof(ContainerKey))
                .Append(" = ")
                .Append(ContainerKey)
                .Append('}');
            return result.ToString();
        }
    }
}
