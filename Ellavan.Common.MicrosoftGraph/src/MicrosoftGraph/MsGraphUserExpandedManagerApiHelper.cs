// Written from its caller (MsGraphUserExpandedManager): the collection users with their manager
// expanded are read from.
namespace Ellavan.Common.MicrosoftGraph
{
    internal static class MsGraphUserExpandedManagerApiHelper
    {
        public const string SvcEndpointPart = "users";
    }
}
