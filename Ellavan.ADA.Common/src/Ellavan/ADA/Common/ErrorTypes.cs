/*
 * Severity of a reported problem: warning or error.
 */
namespace Ellavan.ADA.Common
{
    public enum ErrorTypes
    {
        Warning,
        Error
    }
}
