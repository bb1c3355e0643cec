namespace Ellavan.Common.Compression
{
    /// <summary>
    /// Indicator of compression mode mainly used for standard stream wrappers
    /// <see cref="T:ZLibNative.ZLibNativeInputStream" /> and <see cref="T:ZLibNative.ZLibNativeOutputStream" />
    /// </summary>
    public enum CompressionMode
    {
        /// <summary>
        /// Indicate output stream is decompressing
        /// </summary>
        Decompress = 0,

        /// <summary>
        /// Indicate output stream is compressing
        /// </summary>
        Compress,

        /// <summary>
        /// Indicate output stream is compressing and adding to a zip file
        /// </summary>
        CompressAddInZip,

        // The SharePoint Online snapshot archive's names (126): a new archive is written with
        // Create, an existing one is added to with Update.
        Create = Compress,
        Update = CompressAddInZip
    }
}
