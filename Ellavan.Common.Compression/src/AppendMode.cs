namespace Ellavan.Common.Compression
{
    /// <summary>
    /// The mode to use when opening the zip file.
    /// </summary>
    internal enum AppendMode
    {
        /// <summary>
        /// 0 -> create if file doesn't exist else truncate
        /// </summary>
        Create = 0,

        /// <summary>
        /// 1 -> create if file doesn't exist else append at end
        /// </summary>
        CreateAfter = 1,

        /// <summary>
        /// 2 -> Open an existing file and continue adding files inside zip
        /// </summary>
        AddInZip = 2
    }
}
