/*
 * Contravariant formatter from an IGraphObject subtype to a string; a formatter for a base type
 * can stand in where a formatter for a derived type is expected.
 */
using Ellavan.Common.AzureApi;

namespace Ellavan.O365.AzureAd.Snapshot.SnapshotCollector
{
    public interface IGraphObjectFormatter<in T> where T : IGraphObject
    {
        string Format(T graph);
    }
}
