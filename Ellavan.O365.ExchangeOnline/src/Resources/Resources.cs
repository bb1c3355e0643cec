// Missing from the tree; written from its callers in this part. The short-named members are the
// part's hidden strings (StateInTime/ExchangeOnlineObjectConverter): they are not recreated, each
// returns its own key as text (STAND-IN, decodes nothing). The texts below them are written from
// their callers' use.
namespace Ellavan.O365.ExchangeOnline.Resources
{
    internal static class Resources
    {
        internal static string he { get { return "he"; } }
        internal static string hf { get { return "hf"; } }
        internal static string hg { get { return "hg"; } }
        internal static string hh { get { return "hh"; } }
        internal static string hj { get { return "hj"; } }
        internal static string tk { get { return "tk"; } }
        internal static string tl { get { return "tl"; } }
        internal static string tm { get { return "tm"; } }
        internal static string ur { get { return "ur"; } }

        /// <summary>{0}: the error message.</summary>
        internal const string AzureAuditDataCollectionError = "Exchange Online audit data collection failed: {0}";

        internal const string PowershellPrerequisitesAreNotMet = "The PowerShell prerequisites of the Exchange Online connection are not met.";

        /// <summary>{0}: the scope item id.</summary>
        internal const string ScopeStatusCollectionStarted = "Status collection of scope item {0} started.";
    }

    internal static class ErrorMessages
    {
        internal const string TimeoutWhileWaitingToStart = "Timed out while waiting for the previous collection to finish.";
    }
}
