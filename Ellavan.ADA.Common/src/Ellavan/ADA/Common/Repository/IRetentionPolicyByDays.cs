/*
 * Applies retention for a number of days supplied by the caller.
 */
namespace Ellavan.ADA.Common.Repository
{
    public interface IRetentionPolicyByDays
    {
        void PerformRetention(int days);
    }
}
