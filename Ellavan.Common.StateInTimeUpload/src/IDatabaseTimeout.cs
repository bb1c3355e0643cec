/*
 * Exposes two read-only integer timeouts, one for connecting and one per operation.
 */
namespace Ellavan.Common.StateInTimeUpload
{
    public interface IDatabaseTimeout
    {
        int ConnectionTimeout { get; }

        int OperationTimeout { get; }
    }
}
