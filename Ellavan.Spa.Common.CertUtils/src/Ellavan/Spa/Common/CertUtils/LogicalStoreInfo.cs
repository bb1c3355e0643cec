/*
 * Immutable pair of a certificate store name and a StoreLocation, fixed at construction.
 */
namespace Ellavan.Spa.Common.CertUtils
{
    using Ellavan.Spa.Common.CertUtils.Enrollment;
    using System.Security.Cryptography.X509Certificates;

    public class LogicalStoreInfo : ILogicalStoreInfo
    {
        private readonly string name;
        private readonly StoreLocation location;

        /// <summary>
        /// Values are stored as given, without checking that the named store exists at that
        /// location; a null name is kept as null.
        /// </summary>
        public LogicalStoreInfo(string storeName, StoreLocation storeLocation)
        {
            this.name = storeName;
            this.location = storeLocation;
        }

        // Copy of another store info (CertKeeper keeps its own).
        public LogicalStoreInfo(ILogicalStoreInfo source)
            : this(source.Name, source.Location)
        {
        }

        public string Name
        {
            get
            {
                return this.name;
            }
        }

        public StoreLocation Location
        {
            get
            {
                return this.location;
            }
        }
    }
}
