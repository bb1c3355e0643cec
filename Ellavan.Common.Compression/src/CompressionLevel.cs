namespace Ellavan.Common.Compression
{
    /// <summary>
    /// Use this enumerator to define what <see cref="T:CompressionLevel"/> to
    /// use when compressing a file or a string
    /// </summary>
    public enum CompressionLevel
    {
        /// <summary>
        /// Use default compression level
        /// </summary>
        Default = -1,

        /// <summary>
        /// Uses no compression
        /// </summary>
        None = 0,

        /// <summary>
        /// Results in smallest compression (best is 9)
        /// </summary>
        Best = 9,

        /// <summary>
        /// Compression level 8 (8/9)
        /// </summary>
        Level8 = 8,

        /// <summary>
        /// Compression level 7 (7/9)
        /// </summary>
        Level7 = 7,

        /// <summary>
        /// Compression level 6 (6/9)
        /// </summary>
        Level6 = 6,

        /// <summary>
        /// Compression level 5 (5/9)
        /// </summary>
        Level5 = 5,

        /// <summary>
        /// Compression level 4 (4/9)
        /// </summary>
        Level4 = 4,

        /// <summary>
        /// Compression level 3 (3/9)
        /// </summary>
        Level3 = 3,

        /// <summary>
        /// Second fastest mode
        /// </summary>
        Level2 = 2,

        /// <summary>
        /// Results in fastest compression and worst compression (1/9)
        /// </summary>
        Fastest = 1
    }
}
