/*
 * Provides logger names as static strings, looked up by numeric id from ResourceStrings when the
 * class is first initialized.
 */
namespace Ellavan.O365.Spa.Core
{
    public class LoggerName
    {
        public static readonly string Common = ResourceStrings.GetString(977373544);
        public static readonly string Sit = ResourceStrings.GetString(977373560);
        public static readonly string Classification = ResourceStrings.GetString(977373580);
        public static readonly string SitClassification = ResourceStrings.GetString(977373617); 
    }
}
