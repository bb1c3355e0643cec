/*
 * Pages through Exchange admin audit log entries by running a search command through EcrPowerShell
 * and parsing the XML reply into events. ReadNextPage keeps two pieces of state between calls: the
 * start offset and the last event it returned. It uses them so that consecutive pages neither
 * repeat nor skip entries. Calls must run one after another on the same instance, because every
 * call moves the offset and may replace the remembered event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Exchange2010;
using Ellavan.ADA.Common.Exchange2010.DataCollection;

/// <summary>
/// Collect admin audit data from Exchange server 2010 and later (not Office 365)
/// </summary>
internal sealed class AdminAuditLogReader
{
    private readonly string _exchangeHost;
    private readonly SecureString _password;

    private string _serverUrl;

    /// <summary>
    /// Page size; each query asks for one event more than this.
    /// </summary>
    private int _amount;

    /// <summary>
    /// Offset passed to the search command. After each call it points at the last returned event,
    /// so the next query overlaps the previous page by one.
    /// </summary>
    private int _start;

    /// <summary>
    /// Last event handed back to the caller, matched by Identity on the next page; null until a
    /// page returns at least one event.
    /// </summary>
    private AALResult._Event _lastEvent;

    public AdminAuditLogReader(string serverUrl, string exchangeHost, SecureString password, int amount = 100)
    {
        this._exchangeHost = exchangeHost;
        this._password = password;

        this.SetServerUrl(serverUrl);
        this.SetPageSize(amount);
    }

    #region Accessors
    public string GetServerUrl()
    {
        return this._serverUrl;
    }

    private void SetServerUrl(string value)
    {
        this._serverUrl = value;
    }

    public int GetPageSize()
    {
        return this._amount;
    }

    public void SetPageSize(int value)
    {
        this._amount = value;
    }

    private int GetStart()
    {
        return this._start;
    }

    private void SetStart(int value)
    {
        this._start = value;
    }

    private AALResult._Event GetLastEvent()
    {
        return this._lastEvent;
    }

    private void SetLastEvent(AALResult._Event value)
    {
        this._lastEvent = value;
    }
    #endregion

    public AdminAuditLogResponse ReadNextPage()
    {
        // Requests one event beyond the page size, starting at the current offset.
        string commandletText = string.Format(ResourceStrings.GetString(-1403063794), this.GetPageSize() + 1, this.GetStart());
        AALResult aalSearchResults = AALResult.GetSearchResultsFromXmlString(new EcrPowerShell(this.GetServerUrl(), this._exchangeHost, this._password).ExecScript(commandletText, true));

        // Computed before any events are removed, so a page that is partly or fully trimmed below
        // can still report more.
        bool hasMore = aalSearchResults.Events.Count >= this.GetPageSize();

        // To ovoid events dublicates
        if (hasMore)
        {
            // Dropping every event that shares the last event's run date keeps such a same-time
            // group whole for the next page instead of splitting it across two pages.
            BackupLastIteractionItem(aalSearchResults.Events);
        }

        if (this.GetLastEvent() != null)
        {
            int removingIndex = GetLastEventIndex(this.GetLastEvent(), aalSearchResults.Events);

            if (removingIndex >= 0)
            { // return items after the last event only
                // Example: if the remembered event sits at index 0, start grows by 1 and that
                // single overlapping event is removed.
                this.SetStart(this.GetStart() + removingIndex + 1);
                aalSearchResults.Events.RemoveRange(0, removingIndex + 1);
            }
            else
            { // no last event in the list
                aalSearchResults.Events.Clear();
            }
        }  

        // Worked example with page size 100 and start 0: 101 events arrive, three share the last
        // run date and are dropped, so start becomes 98 here and 97 below, the offset of the event
        // now remembered.
        this.SetStart(this.GetStart() + aalSearchResults.Events.Count);

        if (CollectionHelpers.HasItems(aalSearchResults.Events))
            this.SetLastEvent(aalSearchResults.Events.LastOrDefault());

        // Stepping back one makes the next query begin at the remembered event, which
        // GetLastEventIndex then finds and removes.
        if (this.GetStart() > 0)
        {
            int previous = this.GetStart();
            this.SetStart(previous - 1);
        }

        return new AdminAuditLogResponse(aalSearchResults.Events, hasMore);
    }

    /// <summary>
    /// Linear search by Identity; returns the first match or -1, and -1 makes ReadNextPage discard
    /// the whole page.
    /// </summary>
    private static int GetLastEventIndex(AALResult._Event lastEvent, List<AALResult._Event> events)
    {
        for (int index = 0; index < events.Count; index++)
        {
            if (events[index].Identity == lastEvent.Identity)
            {
                return index;
            }
        }
        return -1;
    }

    private static void BackupLastIteractionItem(IList<AALResult._Event> events)
    {
        if (events.Any())
        {
            // Remove all items that share the run date of the last item
            string lastItemDateUtc = events.Last().RunDateUTC;

            // If every event has the same run date, the list ends up empty.
            for (int i = events.Count - 1; i >= 0 ; i--)
            {
                if (events[i].RunDateUTC.EqualsCaseInsensitive(lastItemDateUtc))
                    events.RemoveAt(i);
            }
        }
    }
}
