// Added: missing from the tree; written from its callers (AzureLicensesProvider, AzureLicenseCollection,
// AzureLicenseManager, SkuObjectTextConverter): a licence (SKU) read from the licence list.
namespace Ellavan.O365.AzureAd.Licensing
{
    public class AzureLicense : AzureLicensedUnit
    {
    }

    /// <summary>
    /// A service plan of a licence, read from the service plan list.
    /// </summary>
    public class AzureServicePlan : AzureLicensedUnit
    {
    }
}
