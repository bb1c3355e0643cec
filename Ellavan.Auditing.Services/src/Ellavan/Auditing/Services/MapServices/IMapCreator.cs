namespace Ellavan.Auditing.Services.MapServices
{
    /// <summary>
    /// Missing from the tree; written from its implementations (MapCreator, FilteredMapCreator):
    /// records the stream position of each appended item, and writes the index on Commit.
    /// </summary>
    public interface IMapCreator<TValue>
    {
        void Append(TValue item, long streamPosition);

        void Commit();
    }
}
