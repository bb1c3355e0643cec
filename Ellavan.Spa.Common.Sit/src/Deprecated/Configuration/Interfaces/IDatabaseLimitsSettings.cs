/*
 * Declares integer database limits: a command timeout and an optimization period in seconds, plus
 * bulk counts and maximum bulk sizes for object, security and ACL uploads.
 */
namespace Ellavan.Spa.Common.Sit.Deprecated.Configuration.Interfaces
{
    public interface IDatabaseLimitsSettings
    {
        int CommandTimeoutSeconds { get; }

        int ConfObjectsBulkCount { get; }

        int ConfObjectsMaxBulkSize { get; }

        int ConfSecurityBulkCount { get; }

        int ConfSecurityAclBulkCount { get; }

        int OptimizationPeriodSeconds { get; }

        int ConfSecurityAclMaxBulkSize { get; }
    }
}
