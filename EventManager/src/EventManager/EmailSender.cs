/*
 * Sends one report as an HTML email to each address in a recipient string. Every recipient gets a
 * separate message. A failed send is traced, written to the health log and remembered in static
 * lists shared by all instances.
 */
using EventCollectorLib;
using System;
using System.Collections.Generic;
using System.Net.Mail;
using ELMLib.Logging;
using ELMLib;

namespace EventManager
{
	public class EmailSender
	{
		private readonly string mailMsg;

		private readonly TaskInfo TI;

		private readonly IHealthDataProvider logWriter;

		/// <summary>
		/// Static and shared across every EmailSender; SendMailErrorsMap keeps duplicate entries
		/// out of this list.
		/// </summary>
		public static List<string> SendMailErrors = new List<string>();

		public static Dictionary<string, bool> SendMailErrorsMap = new Dictionary<string, bool>();

        public string Attach { get; set; }

        public string ReportPolicy { get; set; }

        public string AddSubject { get; set; }

		public EmailSender(IHealthDataProvider healthProvider, TaskInfo ti, string report)
		{
			TI = ti;
			mailMsg = report;
			logWriter = healthProvider;
		}

		/// <summary>
		/// The body argument carries the recipient addresses, not the message text. The message
		/// body is the report passed to the constructor. The return value counts only the
		/// recipients whose send did not throw.
		/// </summary>
		public int RealTimeMailing(string body, string subject, string from, System.Text.Encoding encoding)
		{
			int result = 0;
			string[] array = body.Replace(';', ',').Split(", ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			foreach (string value in array)
			{
				// Each recipient is tried on its own, so one bad address or SMTP failure does not
				// stop the remaining sends.
				try
				{
					MailMessage mailMessage = new MailMessage(from, value)
					{
						Subject = subject,
						IsBodyHtml = true,
						Body = mailMsg,
						BodyEncoding = encoding
					};
					Tracer.TraceInfo(0u, $"Starting sending email notification to {value}");
					Send(TI, mailMessage);
					result++;
					Tracer.TraceInfo(0u, $"Email notification was send succesfully to {value}");
				}
				catch (Exception ex)
				{
					Tracer.TraceWarning(0u, $"Email notification sending for recepient {value}  failed because of {ex.Message}");
					((IHealthLogWriter)logWriter).AppendRecord(EventsHelper.GetCommonWarningWithoutTargetEvent($"Email notification sending for recepient {value}  failed because of {ex.Message}"));
					// The same address failing again, in this call or a later one, is recorded
					// only once.
					if (!SendMailErrorsMap.ContainsKey("Real-time mailing " + value))
					{
						SendMailErrorsMap.Add("Real-time mailing " + value, true);
						SendMailErrors.Add("Real-time mailing " + value);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// The TaskInfo is used directly as the SMTP settings, and a new SmtpMailer is built for
		/// every message.
		/// </summary>
		private void Send(EllaVanLib.ISMTPSettings m_smtpSettings, MailMessage msg)
		{
			SmtpMailer smtpMailer = new SmtpMailer(m_smtpSettings);
			smtpMailer.Send(msg);
		}
	}
}
