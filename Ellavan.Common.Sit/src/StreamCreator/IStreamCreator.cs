/*
 * Opens read and write streams on a source the implementation fixes.
 */
using System.IO;

namespace Ellavan.Common.Sit.StreamCreator
{
    public interface IStreamCreator
    {
        Stream OpenRead();

        Stream OpenWrite();
    }
}
