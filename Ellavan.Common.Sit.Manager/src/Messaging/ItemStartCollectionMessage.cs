namespace Ellavan.Common.Sit.Manager.Messaging
{
    using System;
    using System.Text;

    using Ellavan.Common.Sit.Keys;
    using Ellavan.Common.Sit.OperationService.Keys;
    using Ellavan.Common.Sit.OperationService.Messaging;

    /// <summary>
    /// Represents an inter-service message that is sent from MgmtSvc to TaskHost containing the arguments for an item collection operation.
    /// </summary>
    public class ItemStartCollectionMessage : Message
    {
        /// <summary>
        /// Never null after construction, so consumers can read ItemKey without a null check.
        /// </summary>
        private readonly ItemKey itemKey;

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemStartCollectionMessage"/> class.
        /// </summary>
        /// <param name="itemKey">The identifier of the collection item.</param>
        public ItemStartCollectionMessage(ItemKey itemKey)
        {
            // Rejecting null here means a message without an item can never be created or sent.
            this.itemKey = itemKey ?? throw new ArgumentNullException(nameof(itemKey));
        }

        /// <summary>
        /// Gets the identifier of the collection item.
        /// </summary>
        /// <value>
        /// The identifier of the collection item.
        /// </value>
        public ItemKey ItemKey => this.itemKey;

        /// <inheritdoc/>
        public override string ToString()
        {
            // Output looks like ItemStartCollectionMessage{ItemKey=...}, with the key rendered by
            // its own ToString; a null key cannot occur.
            return new StringBuilder("ItemStartCollectionMessage")
                .Append('{')
                .Append("ItemKey=").Append(this.ItemKey)
                .Append('}')
                .ToString();
        }
    }
}
