/*
 * Reads audit data from a management API. ListContentNotifications pages through content
 * notifications, following the next-page URI taken from response headers. ParseAuditRecords
 * downloads one notification's content, splits its JSON array into single records and parses each
 * into an AuditRecord. Both are lazy iterators, so requests are sent only as results are
 * enumerated. The access token is cached in authResult and refreshed once expired. isDelayNeeded
 * carries over between downloads so that a successful read spaces out the next one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Web.Script.Serialization;

using Common.Logging;

using Ellavan.Common.AzureAd.Authentication;
using Ellavan.O365.Spa.Core.Audit;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Configurations.Interfaces;
using Ellavan.O365.Spa.Core.Services;
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;

internal sealed partial class ManagementApiClient
{
	#region Fields

	/// <summary>
	/// Cached token, null until the first GetAccessToken call.
	/// </summary>
	AuthResult authResult;

	private static readonly ILog log = LogManager.GetCurrentClassLogger();

	private readonly Account account;
	private readonly string tenantId;
	private readonly string authority;

	private readonly AppProperties appProperties;
	private readonly RequestConfiguration requestConfiguration;
	private readonly Ellavan.Common.AzureAd.ApiEndpointConfig apiEndpointConfig;


	/// <summary>
	/// Starts false, so the first download is not delayed. It is set true after a successful read
	/// and false after a failed attempt.
	/// </summary>
	private bool isDelayNeeded;
	private readonly string ContentBaseUri;

	#endregion Fields

	#region Constructor

	public ManagementApiClient(Account account, string tenantId, string authority, AppProperties appProperties,
		RequestConfiguration requestConfiguration, Ellavan.Common.AzureAd.ApiEndpointConfig apiEndpointConfig)
	{
		this.account = account;
		this.tenantId = tenantId;
		this.authority = authority;
		this.appProperties = appProperties;
		this.requestConfiguration = requestConfiguration;
		this.apiEndpointConfig = apiEndpointConfig;

		// Computed once from the endpoint plus a resource suffix. GetUriString builds every
		// listing URI from it.
		ContentBaseUri = apiEndpointConfig.ManagementActivityAPIEndpoint + ResourceStrings.GetString(977380634);
	}

	#endregion Constructor

	#region Methods

	/// <summary>
	/// Nothing runs until enumeration starts, and null content yields no records. Each array
	/// element is serialized back to its own JSON string, so the factory parses one record at a
	/// time. A record that fails is reported and skipped, and the rest still come through.
	/// </summary>
	public IEnumerable<AuditRecord> ParseAuditRecords(ContentNotification contentNotification,
		EventHandler<AuditRecordParseErrorEventArgs> auditRecordParseErrorEventHandler)
	{
		string records = GetRecordStrings(contentNotification.ContentUri);
		if (records == null)
		{
			yield break;
		}

		JavaScriptSerializer serializer = new JavaScriptSerializer();
		IEnumerable<string> recordStrings = serializer.Deserialize<object[]>(records)
			.Select(item => serializer.Serialize(item));

		AuditRecordFactory factory = new AuditRecordFactory();

		foreach (string content in recordStrings)
		{
			AuditRecord auditRecord = ParseAuditRecord(factory, content, auditRecordParseErrorEventHandler);
			if (auditRecord != null)
			{
				yield return auditRecord;
			}
		}
	}

	/// <summary>
	/// Only IO errors caused by sockets and WebException are retried, with the wait growing 1.47
	/// times after each failure. For example, with RetryInterval 1000 and RetryCount 3, the waits
	/// are 1000, 1470 and 2161 ms. After the third failure the loop ends and the last exception is
	/// thrown. A RetryCount of 0 or 1 still makes one attempt, because the condition is checked
	/// after the body.
	/// </summary>
	private string GetRecordStrings(string contentUri)
	{
		string records = null;

		int retryCount = 0;

		// Spaces out a download that follows a successful one by the configured request delay.
		if (isDelayNeeded)
		{
			WaitIfNeed(this.requestConfiguration.RequestDelay);
		}

		Exception occurredException = null;
		int retryIntervalMilliseconds = this.requestConfiguration.RetryInterval;

		do
		{
			try
			{
				retryCount++;

				records = ManagementApiUtils.ReadAsString(contentUri, GetAccessToken());
				// Clears an exception left from an earlier failed attempt so that the loop ends.
				occurredException = null;
				isDelayNeeded = true;
			}
			catch (System.IO.IOException exception) when (exception.InnerException is System.Net.Sockets.SocketException socketException)
			{// "A blocking operation was interrupted by a call to WSACancelBlockingCall" reproduced on some PCs
				isDelayNeeded = false;
				occurredException = exception;
			}
			catch (WebException webException)
			{
				isDelayNeeded = false;
				occurredException = webException;
			}

			if (!isDelayNeeded)
			{
				log.Warn(String.Format("Content retrieval failed. Url = {0}, Attempt = {1}", contentUri, retryCount));
				log.Warn("Exception message: " + occurredException.Message);

				// wait and try again
				WaitIfNeed(retryIntervalMilliseconds);
				// 1000 * 1.47 = 1470, and 1470 * 1.47 = 2160.9, which rounds to 2161.
				retryIntervalMilliseconds = Convert.ToInt32(Math.Round(retryIntervalMilliseconds * 1.47));
			}
		} while (occurredException != null && this.requestConfiguration.RetryCount > retryCount);

		if (occurredException != null)
		{
			throw occurredException;
		}
		
		return records;
	}

	/// <summary>
	/// A zero or negative value skips the sleep, so a setting of 0 turns the wait off.
	/// </summary>
	private void WaitIfNeed(int millisecondTimeout)
	{
		if (millisecondTimeout > 0)
		{
			System.Threading.Thread.Sleep(millisecondTimeout);
		}
	}

	/// <summary>
	/// Catches every exception and returns null, which ParseAuditRecords skips. With no handler,
	/// the failed record is dropped without notice.
	/// </summary>
	private AuditRecord ParseAuditRecord(AuditRecordFactory factory, string content,
		EventHandler<AuditRecordParseErrorEventArgs> auditRecordParseErrorEventHandler)
	{
		try
		{
			return factory.Create(content);
		}
		catch (Exception e)
		{
			if (auditRecordParseErrorEventHandler != null)
			{
				auditRecordParseErrorEventHandler(this, new AuditRecordParseErrorEventArgs(content, e));
			}
		}

		return null;
	}

	[DataContract]
	private sealed class ContentNotificationHelper
	{
		[DataMember(Name = "Items")]
		public Collection<ContentNotification> Items
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Because this is an iterator, the null check runs at the first MoveNext, not at the call.
	/// Pages are requested until the next-page URI is null or empty, and a null response stream
	/// ends the enumeration.
	/// </summary>
	public IEnumerable<ContentNotification> ListContentNotifications(ContentFilter contentFilter)
	{
		if (contentFilter == null)
		{
			throw new ArgumentNullException(@"contentFilter");
		}

		DataContractHelper<ContentNotificationHelper> helper = new DataContractHelper<ContentNotificationHelper>(System.Text.Encoding.UTF8);

		string uriString = GetUriString(contentFilter, tenantId);
		while (!String.IsNullOrEmpty(uriString))
		{
			if (log.IsTraceEnabled)
			{
				log.TraceFormat(CultureInfo.InvariantCulture, "Http request: GET {0}", new object[] { uriString });
			}

			var client = ManagementApiUtils.CreateRequest(uriString, GetAccessToken(), ResourceStrings.GetString(977379442), ManagementApiUtils.DefaultTimeout);
			WebResponse webResponse = client.GetResponse();
			using (System.IO.Stream webResponseStream = webResponse.GetResponseStream())
			{
				if (webResponseStream == null)
				{
					yield break;
				}

				using (System.IO.StreamReader reader = new System.IO.StreamReader(webResponseStream))
				{
					// The body is placed into a resource format string before deserializing into
					// ContentNotificationHelper, whose Items holds the notifications.
					var jsonString = ToContentNotificationJson(reader.ReadToEnd());

					foreach (var item in helper.DeserializeFromJson(jsonString).Items)
					{
						yield return item;
					}

					// Read after all items of the current page have been yielded. An empty value
					// ends the while loop.
					uriString = GetNextPageUri(webResponse.Headers);
				}
			}
		}
	}

	private static string ToContentNotificationJson(string jsonString)
	{
		return String.Format(CultureInfo.InvariantCulture, ResourceStrings.GetString(977380720),
			ResourceStrings.GetString(977380740), jsonString);
	}

	private string GetUriString(ContentFilter contentFilter, string tenant)
	{
		// Both times use the same resource format with the invariant culture, and the tenant is a
		// path segment.
		return String.Format(CultureInfo.InvariantCulture, @"{0}/{1}/content?contentType={2}&startTime={3}&endTime={4}",
			ContentBaseUri,
			tenant,
			ManagementApiUtils.GetContentType(contentFilter.ContentType),
			contentFilter.StartTime.ToString(ResourceStrings.GetString(977380890), CultureInfo.InvariantCulture),
			contentFilter.EndTime.ToString(ResourceStrings.GetString(977380890), CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// Reuses the cached token while its expiry time is not yet past. Otherwise it requests a new
	/// token and logs the new expiry.
	/// </summary>
	private string GetAccessToken()
	{
		if (authResult == null || authResult.ExpiresOn.DateTime < DateTime.UtcNow)
		{
			authResult = ServiceHelper.GetManagementApiAccessToken(account,
				tenantId, authority, appProperties, apiEndpointConfig);
			log.Info("Extien time:" + authResult.ExpiresOn.DateTime.ToString(@"yyyy-MM-dd'T'HH:mm:ssZ"));
		}

		return authResult.AccessToken;
	}

	#endregion Methods
}
