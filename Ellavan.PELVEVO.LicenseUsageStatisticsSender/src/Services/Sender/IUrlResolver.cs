/*
 * Contract for supplying the target address as a string.
 */
namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.Sender
{
    internal interface IUrlResolver
    {
        string GetUrlString();
    }
}
