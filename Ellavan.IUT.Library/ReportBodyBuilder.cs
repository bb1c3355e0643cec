// Part of Ellavan.IUT.Library, missing from the tree and written from its caller (005
// InactiveUserReportMailer): the HTML bodies of the tracker's mails.
using System.Collections;
using System.Net;
using System.Text;
using Ellavan.IUT.Library.Events;

namespace Ellavan.IUT.Library
{
    public static class ReportBodyBuilder
    {
        public enum MessageKind
        {
            /// <summary>The indicator mail: the task met a critical error and has no user list.</summary>
            CriticalError
        }

        /// <summary>The report: the template's header, then one table row per user, in the list's order.</summary>
        public static string BuildMessageBody(CTaskInfo taskInfo, ArrayList users, CustomMailReportIut cmri, string header,
            SharedFuncs.TemplateType templateType, IEventWriter eventWriter)
        {
            var body = new StringBuilder("<html><body>");
            body.Append("<p>").Append(Encode(ReplacePlaceholders(header, taskInfo))).Append("</p>");
            body.Append("<table border=\"1\"><tr>");
            foreach (string column in ADInactUserTracker.Columns)
                body.Append("<th>").Append(Encode(column)).Append("</th>");
            body.Append("</tr>");
            foreach (ADInactUserTracker.SUserInfo user in users)
            {
                body.Append("<tr>");
                foreach (string cell in ADInactUserTracker.Cells(user))
                    body.Append("<td>").Append(Encode(cell)).Append("</td>");
                body.Append("</tr>");
            }
            return body.Append("</table></body></html>").ToString();
        }

        public static string BuildMessageBody(CTaskInfo taskInfo, IEventWriter eventWriter, MessageKind kind)
        {
            return Paragraph(string.Format("The inactive user task for {0} ({1}) stopped with a critical error; see the event log.",
                HelperFunc.GetManagedObjectName(taskInfo), taskInfo.MPName));
        }

        /// <summary>The one line of a mail whose report travels as a CSV attachment.</summary>
        public static string BuildCsvMessageBody(CTaskInfo taskInfo)
        {
            return Paragraph(string.Format("The inactive user report for {0} ({1}) is attached as a CSV file.",
                HelperFunc.GetManagedObjectName(taskInfo), taskInfo.MPName));
        }

        /// <summary>The mail sent instead of the CSV report when it could not be built or sent.</summary>
        public static string BuildMessageBodyError(CTaskInfo taskInfo, string content, IEventWriter eventWriter)
        {
            return Paragraph(string.Format("The inactive user report for {0} ({1}) could not be sent: {2}",
                HelperFunc.GetManagedObjectName(taskInfo), taskInfo.MPName, content));
        }

        private static string ReplacePlaceholders(string text, CTaskInfo taskInfo)
        {
            return (text ?? string.Empty).Replace("%ManObj%", HelperFunc.GetManagedObjectName(taskInfo)).Replace("%MP_Name%", taskInfo.MPName);
        }

        private static string Paragraph(string text)
        {
            return "<html><body><p>" + Encode(text) + "</p></body></html>";
        }

        private static string Encode(string text)
        {
            return WebUtility.HtmlEncode(text ?? string.Empty);
        }
    }
}
