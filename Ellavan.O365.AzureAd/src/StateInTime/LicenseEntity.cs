using System;

namespace Ellavan.O365.AzureAd.StateInTime
{
    /// <summary>
    /// Subscribed license row; SkuId is filled from the snapshot SKU's ObjectId.
    /// </summary>
    public class LicenseEntity: StateInTimeEntity
    {
        private Guid skuId;

        /// <summary>
        /// Gets or sets the SKU ID.
        /// </summary>
        public Guid SkuId
        {
            get { return skuId; }
            set { skuId = value; }
        }

        private string productName;

        /// <summary>
        /// Gets or sets the user-friendly name of the subscribed SKU.
        /// </summary>
        public string ProductName
        {
            get { return productName; }
            set { productName = value; }
        }

        private string stringId;

        /// <summary>
        /// Gets or sets the SKU part number.
        /// </summary>
        public string StringId
        {
            // Stored in the StringSkuId column.
            get { return stringId; }
            set { stringId = value; }
        }
    }
}
