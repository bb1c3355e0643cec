/*
 * Holds static, reassignable log path strings for AIC; the Risk, upload and Azure API paths all
 * start with the common path's text.
 */
namespace Ellavan.O365.Spa.Sit.AIC
{
    public static class AicLoggerPath
    {
        public static string CommonAicLogPath = "invokeCopy";

        public static string ContainerAicLogPath = ".Container";

        public static string RiskAicLogPath = "invokeCopy.scriptChild(0).Risk";

        public static string UploadAicLogPath = "invokeCopy.scriptChild(1).FileConverter-";

        public static string AzureApiAicLogPath = "invokeCopy.scriptChild(0).AzureApi";
    }
}
