/*
 * Talks to the change service and pages through its results, using two cookies that mark the read
 * position for changes and for health errors. TryParseCookie reads both cookies from a file, and
 * the constructor keeps them together with the session time. GetChanges and GetServiceRecords then
 * page through change nodes and health records and advance those cookies, and StoreCookie writes
 * them back in the same layout. When a cookie is null, the first request carries SessionDate so
 * that reading starts from the session time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

using Ellavan.AuditCore;
using Ellavan.O365.Teams.Common;
using Utils = Ellavan.O365.Teams.Common.Utils;
using Ellavan.O365.Teams.Common.Utils.Extensions;

namespace Ellavan.O365.Teams.Collector.AzureAD.Inegration
{
	public class TeamsChangesServiceConnector : ServiceConnectorBase
	{
		private DateTime sessionTime;
		private string cookieFile;
		private string cookie;
		private string errorsCookie;

		public TeamsChangesServiceConnector(string monitoringPlanID, string itemID, DateTime sessionTime, string cookieFile,
			string cookie, string errorsCookie, CancellationToken cancellationToken) : base(monitoringPlanID, itemID,
			nameof(TeamsChangesServiceConnector), cancellationToken)
		{
			this.sessionTime = sessionTime;
			this.cookieFile = cookieFile;
			this.cookie = cookie;
			this.errorsCookie = errorsCookie;
		}

		/// <summary>
		/// File layout: one hex digit N, then N hex digits giving the cookie length L, then L
		/// cookie characters, and any rest is the errors cookie. Example: "312C", then 300
		/// characters, then "xyz" gives a 300-character cookie and errorsCookie "xyz". Returns true
		/// only when a cookie was found; errorsCookie stays null when nothing follows the cookie.
		/// </summary>
		public static bool TryParseCookie(string cookieFile, out string cookie, out string errorsCookie,
			bool complain = true)
		{
			errorsCookie = cookie = null;
			string cookieContent = null;
			try
			{
				cookieContent = File.ReadAllText(cookieFile);
				if (cookieContent.Length > 1)
				{
					int cookieLength;
					if (int.TryParse(cookieContent.Substring(0, 1), NumberStyles.HexNumber, null, out cookieLength))
					{
						int cookieStart = cookieLength + 1;
						int errorCookieLength;
						// The value parsed into errorCookieLength is used as the cookie length;
						// the content must hold the header plus that many characters, or both
						// outputs stay null.
						if ((cookieContent.Length > cookieStart) &&
							int.TryParse(cookieContent.Substring(1, cookieLength), NumberStyles.HexNumber, null, out errorCookieLength) &&
							(cookieContent.Length >= (cookieStart + errorCookieLength)))
						{
							cookie = cookieContent.Substring(cookieStart, errorCookieLength);
							if (cookieContent.Length > (cookieStart + errorCookieLength))
							{
								errorsCookie = cookieContent.Substring(cookieStart + errorCookieLength);
							}
						}
					}
				}
				if ((cookie == null) && complain)
				{
					Common.Logging.Logger.Error("cookie.txt found in " + cookieFile + "\\..\\..\\ is invalid");
				}
			}
			catch (Exception ex)
			{
				// Exceptions are swallowed here and only logged when complain is set, so the
				// method returns false.
				if (complain)
				{
					Common.Logging.Logger.Error("ConfigurationFile " + cookieFile + " not found:" + ex.Message);
				}
			}
			return cookie != null;
		}

		/// <summary>
		/// Sends a single GetChanges request with no batch size, session date or cookie, and only
		/// checks its status; no change nodes are read.
		/// </summary>
		public void CollectChanges()
		{
			ClearSession();
			using (var request = CreateRequest("GetChanges", "/GetChanges"))
			{
				string notificationText = "Changes request has been submitted...";
				Common.Logging.Logger.Info(notificationText);
				this.cancellationToken.ThrowIfCancellationRequested();
				using (var response = ProcessRequest(request))
				{
					ProcessStatusAndErrors(request, response);
				}
			}
		}

		/// <summary>
		/// Runs lazily as an iterator: no request is sent until enumeration starts, and each later
		/// page is fetched only after the caller has consumed the one before it. SessionDate is
		/// added only when there is no cookie and NoInitialCollectIfNoCookieFound is off.
		/// </summary>
		public IEnumerable<IACNode> GetChanges()
		{
			using (var request = CreateRequest("GetChanges", "/GetChanges"))
			{
				request.SetAttribute("MaximumItemsToCollect", CollectorSettings.Current.ChangesCollectSettings.AzureADServiceBatchSize);
				if (cookie == null && !CollectorSettings.Current.ChangesCollectSettings.NoInitialCollectIfNoCookieFound)
				{
					request.SetAttribute("SessionDate", Utils.DateTimeUtil.ToISO(sessionTime));
				}
				Common.Logging.Logger.Info("GetChanges request has been submitted...");
				ClearSession();
				SetCookie(request, "Cookie", cookie);
				bool hasMoreResults;
				do
				{
					this.cancellationToken.ThrowIfCancellationRequested();
					using (var response = ProcessRequest(request))
					{
						ProcessStatusAndErrors(request, response);
						// Later requests go out without SessionDate, so only the first page is
						// tied to the session time.
						RemoveOneTimeOnlyAttributes(request);

						using (var changesNode = response.GetChildByName("AzureADServiceRecords"))
						{
							Common.Logging.Logger.Info("Changes result=" + changesNode.ToStringPresentation());
							ProcessCookie(request, changesNode, "Cookie", ref this.cookie);
							hasMoreResults = changesNode.GetAttributeBool("HasMoreResult");
							uint cnt = changesNode.GetChildCount();
							Common.Logging.Logger.Info(string.Format("{0} changes were found", cnt));
							for (uint i = 0; i < cnt; i++)
							{
								IACNode change = (changesNode.Children[i]);
								// Each child is detached from changesNode before it is yielded,
								// and stepping i and cnt back keeps the loop reading index 0. With
								// 3 children, i wraps from 0 to uint.MaxValue and the loop
								// increment brings it back to 0, while cnt falls 3, 2, 1, 0.
								changesNode.RemoveChildByIndex(i--);
								cnt--;
								change.SetPath("/" + change.GetName());
								yield return change;
							}
						}
					}
				}
				while (hasMoreResults);
			}
		}

		/// <summary>
		/// Unlike GetChanges, this collects every page eagerly into one list and adds SessionDate
		/// whenever errorsCookie is null, with no setting check.
		/// </summary>
		public List<ServiceRecord> GetServiceRecords()
		{
			List<ServiceRecord> azureADServiceRecords = new List<ServiceRecord>();
			using (var request = CreateRequest("GetHealthChanges", "/GetHealthChanges"))
			{
				request.SetAttribute("MaximumItemsToCollect", CollectorSettings.Current.ChangesCollectSettings.AzureADServiceBatchSize);
				if (errorsCookie == null)
				{
					request.SetAttribute("SessionDate", Utils.DateTimeUtil.ToISO(sessionTime));
				}
				const string notificationText = "GetHealthChanges request has been submitted...";
				Common.Logging.Logger.Info(notificationText);
				ClearSession();
				SetCookie(request, "HealthErrorsCookie", errorsCookie);
				bool hasMoreResults;
				do
				{
					this.cancellationToken.ThrowIfCancellationRequested();
					using (var response = ProcessRequest(request))
					{
						ProcessStatusAndErrors(request, response);
						RemoveOneTimeOnlyAttributes(request);

						using (var serviceRecordsNode = response.GetChildByName("AzureADServiceRecords"))
						{
							Common.Logging.Logger.Info("Get changes result=" + serviceRecordsNode.ToStringPresentation());
							ProcessCookie(request, serviceRecordsNode, "HealthErrorsCookie", ref errorsCookie);
							hasMoreResults = serviceRecordsNode.GetAttributeBool("HasMoreResult");
							uint cnt = serviceRecordsNode.GetChildCount();
							Common.Logging.Logger.Info($"{cnt} records were found");
							// Children are not removed here; each one is converted by
							// CreateServiceRecord while serviceRecordsNode is still open.
							for (uint i = 0; i < cnt; i++)
							{
								IACNode child = (serviceRecordsNode.Children[i]);
								azureADServiceRecords.Add(CreateServiceRecord(child));
							}
						}
					}
				}
				while (hasMoreResults);
			}
			return azureADServiceRecords;
		}

		/// <summary>
		/// Call this after GetChanges has been fully enumerated, so that the advanced cookie is
		/// saved. Nothing is written while cookie is null, even if errorsCookie has changed.
		/// </summary>
		public void StoreCookie()
		{
			StoreInFile(this.cookie);
		}

		private void StoreInFile(string cookie)
		{
			if (cookie != null)
			{
				Common.Logging.Logger.Info(@"Updating cookie file: " + cookieFile);
				// Writes the layout that TryParseCookie reads: a 300-character cookie gives the
				// length header "12C", whose own length 3 is written first, so the file starts
				// with "312C".
				string cookieLengthHeader = cookie.Length.ToString("X");
				string cookieFileContent = string.Format("{0:X}{1}{2}{3}",
					cookieLengthHeader.Length, cookieLengthHeader, cookie,
					(this.errorsCookie != null) ? this.errorsCookie : string.Empty);
				Common.Utils.FileUtil.SafeWriteFile(cookieFile, cookieFileContent);
				Common.Utils.FileUtil.SafeWriteFile(Common.Utils.FileUtil.GetBackupFileName(cookieFile), cookieFileContent, " backup");
			}
		}

		private void RemoveOneTimeOnlyAttributes(IACNode request)
		{
			request.RemoveAttributeIfExists("SessionDate");
		}
	}
}
