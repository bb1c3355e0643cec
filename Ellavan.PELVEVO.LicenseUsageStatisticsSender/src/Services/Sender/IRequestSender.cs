/*
 * Contract for delivering an already serialized XML payload.
 */
namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.Sender
{
    internal interface IRequestSender
    {
        void SendXml(string xml);
    }
}
