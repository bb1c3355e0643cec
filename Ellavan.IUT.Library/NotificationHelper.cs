// Part of Ellavan.IUT.Library, missing from the tree and written from its caller (005
// InactiveUserReportMailer): the tracker's notification file, kept beside this library, where the
// text of a report is saved when the report images are missing, and each failed delivery is noted.
using System;
using System.IO;

namespace Ellavan.IUT.Library
{
    public static class NotificationHelper
    {
        public const string NotificationFileName = "Notification.txt";

        private static string Folder
        {
            get { return Path.GetDirectoryName(typeof(NotificationHelper).Assembly.Location); }
        }

        /// <summary>The report's image (Images/Report.png) stands beside the library.</summary>
        public static bool IsImageExist()
        {
            return File.Exists(Path.Combine(Folder, "Images", "Report.png"));
        }

        /// <summary>The report's logo (Images/Logo.png) stands beside the library.</summary>
        public static bool IsLogoImage()
        {
            return File.Exists(Path.Combine(Folder, "Images", "Logo.png"));
        }

        /// <summary>Appends the text to the notification file.</summary>
        public static void SaveText(string text)
        {
            File.AppendAllText(Path.Combine(Folder, NotificationFileName), text + Environment.NewLine);
        }
    }
}
