using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Common.Logging;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureAd.Authentication;
using Ellavan.O365.Spa.Core.Configurations.Interfaces;
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;

internal sealed class ManagementDataService : IManagementDataService
{
    private readonly string tenant;
    private readonly ManagementApiClient managementApiClient;
    private readonly CancellationToken cancellationToken;

    /// <summary>
    /// Initializes a new instance of the <see cref="ManagementDataService" /> class.
    /// </summary>
    /// <param name="client">The Azure client.</param>
    /// <param name="account">The account</param>
    /// <param name="requestConfiguration">The configuration of the HttpClient</param>
    /// <param name="appProperties">The App properties</param>
    /// <param name="apiEndpoints">The library of API endpoints</param>
    /// <param name="cancellationToken">The cancellation requested</param>
    public ManagementDataService(IAuthenticatedClient client, Account account, RequestConfiguration requestConfiguration, AppProperties appProperties, ApiEndpointConfig apiEndpoints, CancellationToken cancellationToken)
    {
        this.cancellationToken = cancellationToken;
        tenant = client.Tenant;
        // Calls to the management service go through this client; the tenant is also kept
        // separately for the Tenant property.
        managementApiClient = new ManagementApiClient(account, client.Tenant, client.ClientId, appProperties, requestConfiguration, apiEndpoints);
        this.cancellationToken = cancellationToken;
    }

    private static readonly ILog Log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Invokes the operation to list audit records for a given content.
    /// </summary>
    /// <param name="contentNotification">The content to list audit records from.</param>
    /// <param name="onParseError">The handler for parse errors.</param>
    /// <returns>
    /// The list of <see cref="AuditRecord"/> objects.
    /// </returns>
    /// <exception cref="System.ArgumentNullException">
    /// contentNotification
    /// </exception>
    public IEnumerable<AuditRecord> GetRecords(ContentNotification contentNotification, EventHandler<AuditRecordParseErrorEventArgs> onParseError)
    {
        if (contentNotification == null)
        {
            throw new ArgumentNullException(ResourceStrings.GetString(977373131));
        }

        if (Log.IsTraceEnabled)
        {
            Log.TraceFormat(CultureInfo.InvariantCulture,
                ResourceStrings.GetString(977373136),
                contentNotification.ContentUri, contentNotification.ContentCreated);
        }

        // Parse errors are passed on with this service as the sender instead of the inner client;
        // a null onParseError throws only when an error is raised.
        return this.managementApiClient.ParseAuditRecords(contentNotification, (sender, e) =>
        {
            onParseError(this, e);
        });
    }

    /// <summary>
    /// Invokes the operation to list available content.
    /// </summary>
    /// <param name="filter">The filter for the operation.</param>
    /// <returns>
    /// The list of <see cref="ContentNotification"/> objects in the specified <paramref name="filter" />.
    /// </returns>
    public IEnumerable<ContentNotification> GetAvailableContent(ContentFilter filter)
    {
        ContentFilter originFilter = new ContentFilter(filter);

        originFilter.StartTime = originFilter.StartTime.ToUniversalTime();
        originFilter.EndTime = originFilter.EndTime.ToUniversalTime();

        // The loop condition compares against the caller's EndTime as given, while the window
        // bounds are kept in UTC.
        while (TimeUtils.Compare(originFilter.StartTime, filter.EndTime) < 0)
        {
            // Cancellation is checked before each window request, so nothing more is fetched once
            // it is signalled.
            this.cancellationToken.ThrowIfCancellationRequested();

            // Each request covers at most ten days past the current start, and never goes past the
            // caller's end.
            originFilter.EndTime = CalculateEndTime(originFilter.StartTime, filter.EndTime.ToUniversalTime());

            // This is reset for each window, so an empty window moves the start to that window's
            // end.
            DateTime? lastContentCreated = null;

            if (Log.IsTraceEnabled)
            {
                Log.TraceFormat(CultureInfo.InvariantCulture, ResourceStrings.GetString(977373082),
                    originFilter.StartTime, originFilter.EndTime);
            }

            foreach (var contentNotification in this.managementApiClient.ListContentNotifications(originFilter))
            {
                // This check also runs between items, so a consumer that stops enumerating is not
                // handed more notifications after cancellation.
                this.cancellationToken.ThrowIfCancellationRequested();

                // The created time is read only after the yield resumes, so it is never read for
                // an item the consumer did not ask past.
                yield return contentNotification;

                lastContentCreated = contentNotification.GetContentCreated();
            }

            // The next window starts at the last notification's created time, which lets items
            // sharing that instant be listed again. If that time equals the current start, the
            // window end is used instead so the loop cannot stall on one instant.
            originFilter.StartTime = (lastContentCreated.HasValue &&
                                      TimeUtils.Compare(originFilter.StartTime,
                                          lastContentCreated.Value) != 0) ?
                                         lastContentCreated.Value.ToUniversalTime() :
                                         originFilter.EndTime;
        }
    }

    /// <summary>
    /// For example, a start of day 0 and an end of day 25 give windows ending on days 10, 20 and 25
    /// when no notification moves the start.
    /// </summary>
    private static DateTime CalculateEndTime(DateTime start, DateTime end)
    {
        // 10 days
        TimeSpan maxTimeSpan = new TimeSpan(10 * TimeSpan.TicksPerDay);

        // If end is before start the span is negative, so the result comes before start.
        TimeSpan timeSpan = TimeUtils.Min(end.Subtract(start), maxTimeSpan);

        return start.Add(timeSpan);
    }

    /// <summary>
    /// Gets the Office365 tenant id.
    /// </summary>
    /// <value>
    /// The identifier.
    /// </value>
    public string Tenant 
    { 
        get 
        {
            return tenant;
        } 
    }
}
