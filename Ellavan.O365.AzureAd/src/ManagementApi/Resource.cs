// Lost from the tree (hidden resource strings): the data-loss warning texts of EventCollector. The
// texts are hidden: each key stands as text (the decoder stand-in's rule, StringDecoder.Standin.cs).
namespace Ellavan.O365.AzureAd.ManagementApi
{
    internal static class Resource
    {
        public const string MaApi_DataLostWarning = "MaApi_DataLostWarning";
        public const string MaApi_LastEvetTime = "MaApi_LastEvetTime";
    }
}
