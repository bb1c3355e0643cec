namespace Ellavan.Common.Services.IO
{
    /// <summary>
    /// Reads and writes one object (a map, settings, a list) kept in a file or stream.
    /// </summary>
    public interface IObjectStorage<T> : IObjectReader<T>, IObjectWriter<T>
    {
    }
}
