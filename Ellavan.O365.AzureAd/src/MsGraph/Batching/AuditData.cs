// Lost from the tree (hidden resource strings): the trace texts of MsGraphBatchHelper. The texts
// are hidden: each key stands as text (the decoder stand-in's rule, StringDecoder.Standin.cs).
namespace Ellavan.O365.AzureAd.MsGraph.Batching
{
    internal static class AuditData
    {
        internal const string CreatingBatchRequest = "CreatingBatchRequest";
        internal const string FormatedDatesForRequest = "FormatedDatesForRequest";
    }
}
