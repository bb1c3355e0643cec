/*
 * Builds a text document describing a collection of subscriptions. The constructor computes the
 * summary once from the collection. Setters can replace the subtitle, the summary or the notes
 * before BuildDocument concatenates fixed fragments, a label, the subtitle, the summary and the
 * notes in that order.
 */
using System.Text;
using EllaVan.SQLReportViewer.Subscription;
using sessioninterfaces.Collection;

internal sealed class SubscriptionDocumentBuilder
{
    private Collection<Subscription> subscriptions;
    private string summary = string.Empty;
    private string subtitle = string.Empty;
    private string notes = string.Empty;

    public SubscriptionDocumentBuilder(Collection<Subscription> subscriptions)
    {
        this.subscriptions = subscriptions;
        // The summary is built once here, so later changes to the collection are not reflected
        // unless SetSubscriptionSummary replaces it. A null collection fails here on Count.
        summary = BuildSummary(subscriptions);
    }

    public string GetSubscriptionSummary()
    {
        return summary;
    }

    public void SetSubscriptionSummary(string value)
    {
        summary = value;
    }

    public string GetSubtitle()
    {
        return subtitle;
    }

    public void SetSubtitle(string value)
    {
        subtitle = value;
    }

    public string GetNotes()
    {
        return notes;
    }

    public void SetNotes(string value)
    {
        notes = value;
    }

    public string BuildDocument()
    {
        return ComposeDocument();
    }

    /// <summary>
    /// The seven parts always appear in this order. string.Concat treats null entries as empty, so
    /// an unset or null subtitle or notes contributes nothing.
    /// </summary>
    private string ComposeDocument()
    {
        StringBuilder document = new StringBuilder();
        string[] parts = new string[7];
        parts[0] = StringDecoder.LookupString(-310031014);
        parts[1] = LabelBuilder.BuildLabel();
        parts[2] = StringDecoder.LookupString(-310030906);
        parts[3] = subtitle;
        parts[4] = summary;
        parts[5] = notes;
        parts[6] = StringDecoder.LookupString(-310031310);
        document.Append(string.Concat(parts));
        return document.ToString();
    }

    private static string GetSubscriptionName(Subscription subscription)
    {
        return subscription.Name;
    }

    /// <summary>
    /// A count of exactly one uses the single-subscription heading and trailer. Any other count,
    /// including zero, uses the plural heading, one table per subscription, then the plural
    /// trailer; zero yields only the heading and trailer.
    /// </summary>
    private static string BuildSummary(Collection<Subscription> subscriptions)
    {
        StringBuilder text = new StringBuilder();
        if (subscriptions.Count == 1)
        {
            text.Append(LocalizedStrings.GetLocalizedText10() + StringDecoder.LookupString(-310031331));
            text.Append(StringDecoder.LookupString(-310031331));
            text.Append(BuildSubscriptionTable(subscriptions[0]));
            text.Append(StringDecoder.LookupString(-310031331));
            text.Append(LocalizedStrings.GetLocalizedText08() + StringDecoder.LookupString(-310031331));
            text.Append(StringDecoder.LookupString(-310031331));
        }
        else
        {
            text.Append(LocalizedStrings.GetLocalizedText09() + StringDecoder.LookupString(-310031331));
            text.Append(StringDecoder.LookupString(-310031331));
            foreach (Subscription subscription in subscriptions)
            {
                text.Append(BuildSubscriptionTable(subscription));
                text.Append(StringDecoder.LookupString(-310031331));
            }
            text.Append(LocalizedStrings.GetLocalizedText07() + StringDecoder.LookupString(-310031331));
            text.Append(StringDecoder.LookupString(-310031331));
        }
        return text.ToString();
    }

    /// <summary>
    /// Emits four rows in order: the subscription name, its description, its report name and the
    /// name taken from ReportDocument. Each row uses the same row-opening and row-closing fragments
    /// and the same cell fragments.
    /// </summary>
    private static string BuildSubscriptionTable(Subscription subscription)
    {
        StringBuilder table = new StringBuilder();
        ReportDocument report = new ReportDocument(subscription.Report);
        string cellStart = StringDecoder.LookupString(-310031184);
        string cellEnd = StringDecoder.LookupString(-310031193);

        table.Append(StringDecoder.LookupString(-310031352));

        table.Append(StringDecoder.LookupString(-310031354));
        table.Append(StringDecoder.LookupString(-310031247));
        table.Append(cellStart + DisplayNameFormatter.NormalizeDisplayName(subscription.Name) + cellEnd);
        table.Append(StringDecoder.LookupString(-310031213));

        table.Append(StringDecoder.LookupString(-310031354));
        table.Append(StringDecoder.LookupString(-310031217));
        // The description goes in as-is, while both names in this table pass through
        // NormalizeDisplayName.
        table.Append(cellStart + subscription.Description + cellEnd);
        table.Append(StringDecoder.LookupString(-310031213));

        table.Append(StringDecoder.LookupString(-310031354));
        table.Append(StringDecoder.LookupString(-310031149));
        table.Append(cellStart + DisplayNameFormatter.NormalizeDisplayName(subscription.Report.Name) + cellEnd);
        table.Append(StringDecoder.LookupString(-310031213));

        table.Append(StringDecoder.LookupString(-310031354));
        table.Append(StringDecoder.LookupString(-310033636));
        table.Append(cellStart + report.GetReportName() + cellEnd);
        table.Append(StringDecoder.LookupString(-310031213));

        table.Append(StringDecoder.LookupString(-310033572));
        return table.ToString();
    }
}
