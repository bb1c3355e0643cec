/*
 * Sends one statistics object; each implementation chooses the format and transport.
 */
namespace Ellavan.Common.CollectorStatistics.Interface
{
    public interface IStatisticsSender
    {
        void Send(object statisticsObject);
    }
}
