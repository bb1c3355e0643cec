/*
 * Builds file storage accessors, filling each argument left at its default with UTF-8 without a
 * byte order mark, a JSON serializer or a NoLockPolicy, while overwriting defaults to true.
 */
using System.Text;

using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core.StorageAccessors
{
    public static class Factory
    {
        /// <summary>
        /// One shared encoding instance; passing false makes it write no byte order mark.
        /// </summary>
        private static readonly Encoding _defaultEncoding = new UTF8Encoding(false);

        public static IStorageAccessor<T> GetFileStorageAccessor<T>(
            string filename, Encoding encoding = default,
            IObjectSerializer<T> serializer = default,
            ILockPolicy lockPolicy = default,
            bool overwriteIfExists = true) where T : class
        {
            return new FileStorageAccessor<T>(
                filename,
                encoding ?? GetDefaultEncoding(),
                serializer ?? new JsonObjectSerializer<T>(),
                overwriteIfExists,
                lockPolicy ?? new NoLockPolicy());
        }

        private static Encoding GetDefaultEncoding()
        {
            return _defaultEncoding;
        }
    }
}
