/*
 * Produces statistics senders so callers need not know how they are built.
 */
namespace Ellavan.Common.CollectorStatistics.Interface
{
    public interface IStatisticsSenderFactory
    {
        IStatisticsSender CreateSender();
    }
}
