namespace Ellavan.Spa.Common.CertUtils
{
    using System.Security.Cryptography.X509Certificates;

    // Container for store, not a physical
    public interface ILogicalStoreInfo
    {
        string Name { get; }

        StoreLocation Location { get; }
    }
}
