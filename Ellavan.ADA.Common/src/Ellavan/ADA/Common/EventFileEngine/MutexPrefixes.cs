/*
 * Fixed-value kinds, numbered 0 to 2, that select which mutex prefix applies.
 */
namespace Ellavan.ADA.Common.EventFileEngine
{
    public enum MutexPrefixes
    {
        AALSnapshot = 0,
        Merging = 1,
        AdevtFile = 2
    }
}
