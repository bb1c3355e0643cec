using Ellavan.Common.Services;

namespace Ellavan.Auditing.Services.MapServices
{
    /// <summary>
    /// Missing from the tree; written from its implementation (FileDataMapCreator) and its caller
    /// (FileIndexMap): a map creator that also reads through the index it is building.
    /// </summary>
    public interface IFileDataMapCreator<TKey, TValue> : IMapCreator<TValue>
    {
        IFileDataMap<TKey, TValue> GetCurrentDataMap();

        void Remove(TValue item, long streamPosition);
    }
}
