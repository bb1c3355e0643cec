/*
 * Gives helpers for logging: extension methods that write a LogEventInfo to a writer or render one
 * as text. It also has methods that write cancellation notes and an email settings summary to a
 * Common.Logging ILog.
 */
using System;
using System.Globalization;
using System.Linq;
using Common.Logging;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Data;


namespace Ellavan.Spa.Common.Core.Logging
{
    public static class LogUtils
    {
        /// <summary>
        /// Appends log event to the writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="source">The source event.</param>
        public static void LogEventCore(this IDataSetWriter<LogEventInfo> writer, LogEventInfo source)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            
            writer.AppendRecord(source);
            // Flushes after every single event, so each one is pushed through the writer before
            // the call returns.
            writer.Flush();
        }

        public static void LogOperationCanceled(ILog log)
        {
            // The default name becomes the subject of the message, giving "cancelled by the
            // request has been cancelled".
            LogOperationCanceled(log, "cancelled by the request");
        }

        public static void LogOperationCanceled(ILog log, string name)
        {
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            log.Info(name + " has been cancelled");
        }

        public static void LogEvent(this IDataSetWriter<LogEventInfo> writer, LogEventInfo source)
        {
            // Behaves the same as LogEventCore, including its null checks and the flush.
            LogEventCore(writer, source);
        }

        public static string GetString(this LogEventInfo source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            
	        // Example: Id 5, Category 2, parameters ["a", "b"] give "LogEvent: Id: 5, Category: 2,
	        // Level: <level name>, Params: [a, b]". An enum value is formatted as its name when it
	        // has one.
	        return String.Format(
	            CultureInfo.InvariantCulture,
	            "LogEvent: Id: {0}, Category: {1}, Level: {2}, Params: [{3}]",
	            source.Id, source.Category, source.Level, String.Join(", ", source.Parameters.ToArray()));
        }

        public static void LogConfiguration(ILog logger, EmailConfiguration mailSettings)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            if (mailSettings == null)
            {
                throw new ArgumentNullException("mailSettings");
            }

            logger.Info("Email configuration");
            logger.Info("\tSender: " + mailSettings.Sender);
            logger.Info("\tSmtpServer: " + mailSettings.SmtpServer);
            // Each setting is written on its own Info line, tab-indented under the heading.
            logger.Info("\tPort: " + mailSettings.Port.ToString());
            logger.Info("\tUseSsl: " + mailSettings.UseSsl.ToString());
            logger.Info("\tUseImplicitSsl: " + mailSettings.UseImplicitSsl.ToString());
            logger.Info("\tSmtpAuthentication: " + mailSettings.SmtpAuthentication.ToString());

            // The user name is written only when SMTP authentication is on.
            if (mailSettings.SmtpAuthentication)
            {
                logger.Info("\tUserName: " + mailSettings.UserName);
            }
        }
    }
}
