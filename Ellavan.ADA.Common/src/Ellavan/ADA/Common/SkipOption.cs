/*
 * Skip choice: none, skip, or skip silently.
 */
namespace Ellavan.ADA.Common
{
    public enum SkipOption
    {
        None,
        Skip,
        SkipSilent
    }
}
