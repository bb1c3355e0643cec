namespace Ellavan.Common.Sit.Manager.Messaging
{
    using System;
    using System.Text;

    using Ellavan.Common.Sit.Keys;
    using Ellavan.Common.Sit.OperationService.Keys;
    using Ellavan.Common.Sit.OperationService.Messaging;

    /// <summary>
    /// Represents an inter-service message that is sent from TaskHost to MgmtSvc to notify that we changed zero session upload state.
    /// </summary>
    public class ZeroSessionUploadStateChangedMessage : Message
    {
        /// <summary>
        /// Set once in the constructor and never null, so every message names exactly one
        /// container.
        /// </summary>
        private readonly ContainerKey containerKey;

        /// <summary>
        /// Initializes a new instance of the <see cref="ZeroSessionUploadStateChangedMessage"/> class.
        /// </summary>
        /// <param name="containerKey">The container key of the upload operation.</param>
        public ZeroSessionUploadStateChangedMessage(ContainerKey containerKey)
        {
            // Fails at construction rather than later in the receiver, which could not tell which
            // container changed.
            this.containerKey = containerKey ?? throw new ArgumentNullException(nameof(containerKey));
        }

        /// <summary>
        /// Gets the container key of the upload operation.
        /// </summary>
        /// <value>
        /// The container key of the upload operation.
        /// </value>
        public ContainerKey ContainerKey => this.containerKey;

        /// <inheritdoc/>
        public override string ToString()
        {
            // Output looks like ZeroSessionUploadStateChangedMessage{ContainerKey=...}, using the
            // key's own ToString; only the type name and key appear.
            return new StringBuilder("ZeroSessionUploadStateChangedMessage")
                .Append('{')
                .Append("ContainerKey=").Append(this.ContainerKey)
                .Append('}')
                .ToString();
        }
    }
}
