// The part's message texts (namespace EllaVan.SQLReportViewer.Properties, names plain in the code: StepFour),
// lost from the tree and written in their plainest form.
namespace EllaVan.SQLReportViewer.Properties
{
    internal static class UserMessages
    {
        internal static string IncorrectScheduleInfoText()
        {
            return "The schedule is not valid. Choose how often the report is sent.";
        }

        internal static string IncorrectScheduleInfoCaption()
        {
            return "Subscription schedule";
        }
    }
}
