using System;
using System.IO;
using Ellavan.O365.Teams.Common.Utils;

namespace Ellavan.O365.Teams.Common
{
    /// <summary>
    /// Encapsulates session time and root folder.
    /// Name of folder is generated from session time.
    /// </summary>
    public class Session
    {
        private DateTime m_sessionTime;
        private string m_folder;

        /// <summary>
        /// Gets session time.
        /// </summary>
        public DateTime Time
        {
            get { return m_sessionTime; }
        }

        /// <summary>
        /// Initialize a new instance of class Session.
        /// </summary>
        public Session(DateTime sessionTime, string sessionFolder)
        {
            SetSessionTime(sessionTime);
            Folder = sessionFolder;
        }

        /// <summary>
        /// The folder name is derived from the session time through the converter, so sessions with
        /// equal times share a folder.
        /// </summary>
        public Session(DateTime sessionTime, string workingFolder, DateTimeUtil.DateTimeConverter dateTimeConverter)
        {
            SetSessionTime(sessionTime);
            Folder = Path.Combine(workingFolder, dateTimeConverter.Convert(sessionTime));
        }

        private void SetSessionTime(DateTime time)
        {
            m_sessionTime = time;
        }

        /// <summary>
            /// Gets or sets session folder name.
            /// </summary>
        public string Folder
        {
            get { return m_folder; }
            set { m_folder = value; }
        }

        /// <summary>
        /// Gets the last part of the session folder path.
        /// </summary>
        public string Name
        {
            // The last path segment; with a trailing separator the result is empty.
            get { return Path.GetFileName(Folder); }
        }
    }
}
