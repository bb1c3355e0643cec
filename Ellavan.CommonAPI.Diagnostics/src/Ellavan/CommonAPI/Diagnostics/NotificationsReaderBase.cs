namespace Ellavan.CommonAPI.Diagnostics
{
    using System;
    using Ellavan.CommonAPI.Common;
    using Ellavan.CommonAPI.Interfaces;

    /// <summary>
    /// Read notifications.
    /// </summary>
    public abstract class NotificationsReaderBase : XmlFileSettingsReader<NotificationsList>, INotificationsReader, INotificationsWriter
    {
        /// <summary>
        /// File name with notifications.
        /// </summary>
        protected string _fileName;

        /// <summary>
        /// Initializes a protected instance of the <see cref="NotificationsReaderBase"/> class.
        /// </summary>
        /// <param name="settingsFileName">Settings file name.</param>
        /// <param name="settingsFileTemplate">Settings file template name.</param>
        /// <param name="logWriter">Logger instance.</param>
        protected NotificationsReaderBase(string settingsFileName, string settingsFileTemplate, ILogWriter logWriter)
            : base(settingsFileName, settingsFileTemplate, logWriter)
        {
            // Kept only for error messages; the file itself is located by the base reader.
            this._fileName = settingsFileName;
        }

        /// <summary>
        /// Try to read XML config data.
        /// </summary>
        /// <param name="notifications">Readed notifications data.</param>
        /// <param name="folderPath">Path to SettingsFileName file.</param>
        /// <returns>False, if nothing to read or read exception occured.</returns>
        public bool TryRead(out NotificationsList notifications, string folderPath)
        {
            // Callers always get a non-null list, even when the read fails.
            notifications = new NotificationsList();

            try
            {
                notifications = this.Read(folderPath);
                return true;
            }
            catch (Exception er)
            {
                this.LogWriter.TraceError(@"Can't read " + this._fileName + ": " + er.Message);
                return false;
            }
        }

        /// <summary>
        /// Try to save dataset with notifications to XML.
        /// </summary>
        /// <param name="notifications">Notifications dataset to write to XML.</param>
        /// <param name="folderPath">Path to SetitngsFileName file.</param>
        /// <returns>False, if write exception occured.</returns>
        public bool TryWrite(NotificationsList notifications, string folderPath)
        {
            try
            {
                this.Write(folderPath, notifications);
                return true;
            }
            catch (Exception er)
            {
                this.LogWriter.TraceError("Can't write " + this._fileName + ": " + er.Message);
                return false;
            }
        }
    }
}
