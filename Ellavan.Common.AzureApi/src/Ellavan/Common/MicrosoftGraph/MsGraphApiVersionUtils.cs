/*
 * Maps each GraphApiVersion value to the URL format constant used to build request URLs, as an
 * extension method on the enum. Any value outside the four handled cases throws
 * ArgumentOutOfRangeException.
 */
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;

namespace Ellavan.Common.MicrosoftGraph
{
    public static class MsGraphApiVersionUtils
    {
        
        public static string ToRequestString(this GraphApiVersion msGraphApiVersion)
        {
            switch (msGraphApiVersion)
            {
                case GraphApiVersion.MsGraphV1:
                    return Consts.MsGraphUrlFormat;
                case GraphApiVersion.MsGraphBeta:
                    return Consts.MsGraphBetaUrlFormat;
                case GraphApiVersion.AzureAdGraphV16:
                    return Consts.AzureAdGraphUrlFormat;
                case GraphApiVersion.AzureAdGraphBeta:
                    return Consts.MsGraphBetaUrlFormat;
            }
            // Reached only for values not matched above, such as an integer cast to the enum.
            throw new System.ArgumentOutOfRangeException(nameof(msGraphApiVersion), msGraphApiVersion, null);
        }
    }
}
