// Written from its callers (049 BatchResponseHelper, GenericCollectionParser,
// CollectionParserToObjectNode): member names of Microsoft Graph JSON replies.
namespace Ellavan.Common.AzureApi.JSON
{
    public static class JsonPropertyNames
    {
        public const string Id = "id";
        public const string Value = "value";
        public const string Body = "body";
        public const string BodyError = "error";
        public const string OdataType = "@odata.type";
    }
}
