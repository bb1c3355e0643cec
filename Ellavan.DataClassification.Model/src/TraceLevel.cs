/*
 * Trace levels numbered from Off (0) through Debug (5).
 */
namespace Ellavan.DataClassification
{
    public enum TraceLevel
    {
        Off,
        Error,
        Warning,
        Info,
        Verbose,
        Debug
    }
}
