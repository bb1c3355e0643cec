namespace Ellavan.Common.Compression
{
    /// <summary>
    /// The values are the zip format method ids written to entry headers: 0 is stored, 8 is
    /// deflate.
    /// </summary>
    internal enum CompressionMethod
    {
        /// <summary>
        /// No compression for zip file (store mode)
        /// </summary>
        NoCompression = 0,

        /// <summary>
        /// Deflation algorithm used by zip
        /// </summary>
        Deflated = 8
    }
}
