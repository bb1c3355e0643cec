/*
 * Applies retention without parameters, unlike IRetentionPolicyByDays, which takes days.
 */
namespace Ellavan.ADA.Common.Repository
{
    public interface IRetentionPolicy
    {
        void PerformRetention();
    }
}
