namespace Ellavan.O365.AzureAd.StateInTime
{
    /// <summary>
    /// Certificate issuer row, keyed by a storage-local integer id.
    /// </summary>
    public class IssuerEntity : StateInTimeEntity
    {
        private int issuerId;
        private string issuerName;

        public int IssuerId 
        {
            get { return issuerId; } 
            set { issuerId = value; } 
        }

        /// <summary>
        /// Gets or sets the name of the issuer.
        /// </summary>
        public string IssuerName 
        {
            get { return issuerName; }
            set { issuerName = value; }
        }
    }
}
