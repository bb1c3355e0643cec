// Part of Ellavan.Common.AzureAPIHelper, missing from the tree and written from its caller (143's
// ConfigurationExtractor): the attribute names of the native (service desk) app on a managed
// object's NativeAppInfo node. No file in the tree writes that node or names its attributes, so
// each key stands under its own name.
namespace Ellavan.Common.AzureApiHelper
{
    public static class AzureApiEntryPoint_Config
    {
        public const string CONFIG__SD_APP_NAME = "CONFIG__SD_APP_NAME";
        public const string CONFIG__SD_APP_CLIENT_ID = "CONFIG__SD_APP_CLIENT_ID";
    }
}
