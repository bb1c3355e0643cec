using System.Collections.Generic;
using System.IO;

namespace Ellavan.Common.Sit.Cancellation
{
    // Lost from the decompiled tree; written from its callers (057, 060, 062, 064).
    /// <summary>
    /// Cancellation checked between the items of an enumeration and between the blocks of a
    /// stream copy: a cancelled token throws before the next item or block.
    /// </summary>
    public static class CancellationExtensions
    {
        public static IEnumerable<T> ToCancellableEnumerable<T>(this IEnumerable<T> source, ICancellationToken cancellationToken)
        {
            Throw.IfNull(source, nameof(source));
            Throw.IfNull(cancellationToken, nameof(cancellationToken));
            return Iterate(source, cancellationToken);
        }

        private static IEnumerable<T> Iterate<T>(IEnumerable<T> source, ICancellationToken cancellationToken)
        {
            foreach (var item in source)
            {
                cancellationToken.ThrowIfCancellationRequested();
                yield return item;
            }
        }

        public static void CopyTo(this Stream source, Stream destination, ICancellationToken cancellationToken, int bufferSize)
        {
            Throw.IfNull(source, nameof(source));
            Throw.IfNull(destination, nameof(destination));
            var buffer = new byte[bufferSize];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                cancellationToken.ThrowIfCancellationRequested();
                destination.Write(buffer, 0, read);
            }
        }
    }
}
