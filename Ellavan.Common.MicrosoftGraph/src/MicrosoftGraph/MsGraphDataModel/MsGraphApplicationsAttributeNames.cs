// Written from its caller (050's PasswordRotator): names and formats of Microsoft Graph application
// objects.
namespace Ellavan.Common.MicrosoftGraph.MsGraphDataModel
{
    public static class MsGraphApplicationsAttributeNames
    {
        /// <summary>The client id of an application, the property a filter by client id names.</summary>
        public const string AppId = "appId";
    }

    public static class MsGraphUtcTimeSettings
    {
        /// <summary>UTC date and time as Microsoft Graph takes it, e.g. 2026-12-13T09:00:00Z.</summary>
        public const string DATE_FORMAT = "yyyy-MM-dd'T'HH:mm:ss'Z'";
    }
}
