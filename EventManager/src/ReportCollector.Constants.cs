// Part of EventManager (the rest of ReportCollector, in ReportCollector.cs), missing from the tree
// and written from its uses there: the names and patterns the collector works with.
internal sealed partial class ReportCollector
{
    /// <summary>The notifier state of a task, in its configuration folder.</summary>
    private const string NotifyEventHistoryFile = "NotifyEventHistory.xml";

    /// <summary>The log name a filter on "all logs" carries.</summary>
    private const string EventJournalNameDefault = "*";

    /// <summary>The extensions of the collector's leftover data and backup files in a computer's folder.</summary>
    private const string DataFolderName = ".dat";
    private const string BackupFolderName = ".bak";

    /// <summary>A DNS host name (labels of letters, digits and hyphens, dot-separated, no spaces).</summary>
    private const string WithoutSpaceHostNameMask = @"^[A-Za-z0-9]([A-Za-z0-9\-]{0,61}[A-Za-z0-9])?(\.[A-Za-z0-9]([A-Za-z0-9\-]{0,61}[A-Za-z0-9])?)*$";

    /// <summary>A NetBIOS computer name: 1 to 15 characters, none of \ / : * ? " &lt; &gt; |.</summary>
    private const string NetBiosMask = @"^[^\\/:*?""<>|\s]{1,15}$";
}
