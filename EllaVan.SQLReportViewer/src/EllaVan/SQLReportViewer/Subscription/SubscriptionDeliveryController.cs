/*
 * Loads the subscriptions stored at the file path in the delivery parameters and checks the report
 * server before doing any work. For each subscription that is due, it renders the report to a file
 * and groups the result by recipient address. Each recipient then gets one mail that covers all of
 * their subscriptions and carries every rendered file as an attachment. A failure in one
 * subscription or one mail becomes a warning and the run goes on. The subscription file is saved
 * at the end so that updated LastRun times persist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EllaVan.SubscriptionHelper;
using SMTPSettings = EllaVan.SubscriptionHelper.SMTPSettings;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

using EllaVan;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVanLib;
using sessioninterfaces;
using sessioninterfaces.Common;

namespace EllaVan.SQLReportViewer.Subscription
{
	public class SubscriptionDeliveryController : ISubscriptionDeliveryController
	{
		/// <summary>
		/// An empty collection returns with no warnings and without saving the file. A failed
		/// server check throws ArgumentException carrying the validator's message before any
		/// subscription is touched.
		/// </summary>
		public void DeliverySubscriptions(SMTPSettings smtpSettings, SubscriptionDeliveryParameters deliveryParameters, out string[] warnings)
		{
			List<string> internalWarnings = new List<string>();
			SubscriptionDeliveryTracer.TraceParameters(smtpSettings, deliveryParameters);
			SubscriptionManager subscriptionManager = new SubscriptionManager(deliveryParameters.SubscriptionFilePath);
			subscriptionManager.Load();
			Trace.TraceInformation(string.Format(StringDecoder.LookupString(-310029745), subscriptionManager.Collection.Count));
			if (subscriptionManager.Collection.Count == 0)
			{
				warnings = internalWarnings.ToArray();
				return;
			}
			string reportServerUrl = this.GetReportServerUrl(deliveryParameters);
			SubscriptionDeliveryTracer.TraceParameters(deliveryParameters.ProviderName, reportServerUrl);
			// Keyed by mail address, so a recipient listed on several subscriptions ends up with
			// one combined delivery.
			Dictionary<string, SubscriptionDelivery> subscriptionDeliveryByRecipient = new Dictionary<string, SubscriptionDelivery>();
			string empty = string.Empty;
			if (!Singleton<SrsServerValidator>.Instance.ValidateAndCache(reportServerUrl, true, out empty))
			{
				throw new ArgumentException(empty);
			}
			foreach (Subscription subscription in subscriptionManager.Collection)
			{
				// Each subscription gets its own try, so one that throws is logged and turned into
				// a warning while the rest still run.
				try
				{
					this.AddDeliveryOfSubscription(deliveryParameters, subscription, reportServerUrl, subscriptionDeliveryByRecipient, internalWarnings);
				}
				catch (Exception ex)
				{
					Trace.TraceError(StringDecoder.LookupString(-310029651) + ex.ToString());
					internalWarnings.Add(StringDecoder.LookupString(-310029684) + subscription.Name + StringDecoder.LookupString(-310029584) + ex.Message);
				}
			}
			try
			{
				SendDeliveries(smtpSettings, deliveryParameters, subscriptionDeliveryByRecipient, internalWarnings);
			}
			finally
			{
				warnings = internalWarnings.ToArray();
				subscriptionManager.Save();
			}
		}

		/// <summary>
		/// Builds each recipient's body from its subscriptions plus the header and footer, then
		/// sends it. Only InvalidOperationException is caught and turned into a warning; other
		/// exceptions propagate.
		/// </summary>
		private static void SendDeliveries(SMTPSettings smtpSettings, SubscriptionDeliveryParameters deliveryParameters, Dictionary<string, SubscriptionDelivery> subscriptionDeliveryByRecipient, List<string> warnings)
		{
			foreach (KeyValuePair<string, SubscriptionDelivery> current in subscriptionDeliveryByRecipient)
			{
				try
				{
					SubscriptionDocumentBuilder builder = new SubscriptionDocumentBuilder(current.Value.Subscriptions);
					builder.SetSubtitle(deliveryParameters.Header);
					builder.SetNotes(deliveryParameters.Footer);
					current.Value.Body = builder.BuildDocument();
					MailController.SendMail(smtpSettings, deliveryParameters.Sender, current.Value.Body, current.Value.Subject, current.Value.Recipients, current.Value.Attachments);
				}
				catch (InvalidOperationException ex2)
				{
					Trace.TraceError(StringDecoder.LookupString(-310029651) + ex2.ToString());
					warnings.Add(StringDecoder.LookupString(-310029591) + ex2.Message);
				}
			}
		}

		/// <summary>
		/// Returns early for disabled subscriptions and for those where RunLosted returns false. If
		/// the server fails TryValidateServer, it adds a warning and returns. Otherwise it prepares
		/// the parameters, checks for data, renders the report and registers it for every checked
		/// address.
		/// </summary>
		private void AddDeliveryOfSubscription(SubscriptionDeliveryParameters @params, Subscription subscription, string reportServerUrl, Dictionary<string, SubscriptionDelivery> subscriptionDeliveryByRecipient, List<string> warnings)
		{
			Trace.TraceInformation(StringDecoder.LookupString(-310029619), new object[]
			{
				subscription.Name
			});
			Trace.TraceInformation(subscription.SubscriptionScheduleInfo());
			if (!subscription.Enabled)
			{
				return;
			}
			if (!subscription.ScheduleInfo.RunLosted())
			{
				return;
			}
			bool hasData = false;
			string validationMessage = string.Empty;
			if (!Singleton<SrsServerValidator>.Instance.TryValidateServer(reportServerUrl, out validationMessage))
			{
				warnings.Add(string.Format(StringDecoder.LookupString(-310030059), reportServerUrl, validationMessage));
				return;
			}
			// The previous LastRun and the current time are the two times passed to
			// ProcessReportParameters.
			DateTime lastRun = subscription.ScheduleInfo.LastRun;
			DateTime dateTime = DateTime.Now;
			ReportProcessor processor = subscription.Report.Processor;
			processor.ProcessReportParameters(lastRun, dateTime, @params.ProductDisplayName, @params.ManagedObjectName, subscription.ReportParameters);
			try
			{
				hasData = processor.ContainsData(reportServerUrl, subscription.Report, subscription.ReportParameters);
			}
			catch (Exception ex)
			{
				// If the data check throws, the report is treated as having data so it is still
				// rendered and sent.
				hasData = true;
				Trace.TraceWarning(StringDecoder.LookupString(-310029976), new object[]
				{
					subscription.Report.Name, 
					subscription.Name, 
					ex.ToString()
				});
			}
			// LastRun moves forward before the empty check, so a run skipped for no data still
			// counts. For example, if the last run was 08:00 and it is now 09:00, the next call
			// passes 09:00 as its start time.
			subscription.ScheduleInfo.LastRun = dateTime;
			if (!subscription.SendIfEmpty && !hasData)
			{
				return;
			}
			Trace.TraceInformation(StringDecoder.LookupString(-310029839));
			Trace.TraceInformation(subscription.SubscriptionScheduleInfo());
			ReportRenderer reportRenderer = new ReportRenderer(reportServerUrl);
			// The output folder comes from a user-level environment variable and is created when
			// it does not exist.
			string environmentVariable = Environment.GetEnvironmentVariable(StringDecoder.LookupString(-310029884), EnvironmentVariableTarget.User);
			if (!Directory.Exists(environmentVariable))
			{
				Directory.CreateDirectory(environmentVariable);
			}
			string reportFileName = string.Format(StringDecoder.LookupString(-310033929), subscription.Name, subscription.Report.Name, subscription.Extension.Extension);
			string reportPath = Path.Combine(environmentVariable, reportFileName);
			Trace.TraceInformation(string.Format(StringDecoder.LookupString(-310030273), subscription.Name, lastRun.ToString(), dateTime.ToString()));
			// reportPath is passed by ref, so the path the renderer leaves in it is the one
			// attached below.
			reportRenderer.RenderReport(subscription.Report, subscription.Extension, subscription.ReportParameters, ref reportPath);
			Trace.TraceInformation(StringDecoder.LookupString(-310030226));
			foreach (MailAddress mailAddress in subscription.MailAddresses)
			{
				if (mailAddress.Checked)
				{
					// Unchecked addresses are skipped. The first subscription for an address
					// creates its entry and later ones append to it. The Subject is overwritten
					// each time, so the last subscription's report display name wins.
					if (!subscriptionDeliveryByRecipient.ContainsKey(mailAddress.Mail))
					{
						subscriptionDeliveryByRecipient.Add(mailAddress.Mail, new SubscriptionDelivery());
					}
					subscriptionDeliveryByRecipient[mailAddress.Mail].Recipients.Add(mailAddress.Mail);
					subscriptionDeliveryByRecipient[mailAddress.Mail].Subject = string.Format(StringDecoder.LookupString(-310034407), @params.ProductDisplayName, subscription.Report.DisplayName);
					subscriptionDeliveryByRecipient[mailAddress.Mail].Attachments.Add(reportPath);
					subscriptionDeliveryByRecipient[mailAddress.Mail].Subscriptions.Add(subscription);
				}
			}
		}

		/// <summary>
		/// Formats a lookup value from the provider name and managed object name, then asks
		/// DB_Utils for the report server URL.
		/// </summary>
		private string GetReportServerUrl(SubscriptionDeliveryParameters @params)
		{
			string text = StringDecoder.LookupString(-310033859);
            string text2 = string.Format(StringDecoder.LookupString(-310032615), @params.ProviderName, @params.ManagedObjectName);
			return DB_Utils.GetDBReportServer(text, text2);
		}
	}
}
