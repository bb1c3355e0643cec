/*
 * Declares how one DiffQuery JSON node is converted into a single AzureAdChange.
 */
using Ellavan.Common.AzureApi.JSON;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery
{
    internal interface IDiffQueryConverter
    {
        AzureAdChange ConvertToChange(JsonNode node);
    }

}
