/*
 * Two-valued outcome of a collection; Failed is zero, so default(CollectionResult) is Failed.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
    public enum CollectionResult
    {
        Failed,
        Success,
    }
}
