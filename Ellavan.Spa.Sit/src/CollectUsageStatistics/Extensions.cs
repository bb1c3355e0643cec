/*
 * Divides by 1024 twice in single precision, so 1,048,576 bytes gives 1.0.
 */
namespace Ellavan.Spa.Sit.CollectUsageStatistics
{
    static class Extensions
    {
        internal static double ConvertBytesToMegabytes(this long bytes)
        {
            return (bytes / 1024f) / 1024f;
        }
    }
}
