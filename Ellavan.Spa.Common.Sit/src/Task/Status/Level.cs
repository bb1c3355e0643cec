/*
 * Status levels, from None through Succeeded and Warning to Failed.
 */
namespace Ellavan.Spa.Common.Sit.Task.Status
{
    internal enum Level
    {
        None,

        Succeeded,

        Warning,

        Failed
    }
}
