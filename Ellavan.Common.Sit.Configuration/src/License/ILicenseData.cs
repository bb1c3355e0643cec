/*
 * Read-only view of license state: several independent boolean flags, the remaining days as a
 * long, and a type string.
 */
namespace Ellavan.Common.Sit.Configuration.License
{
    public interface ILicenseData
    {
        bool IsEvaluation { get; }
        bool IsExpired { get; }

        long DaysLeft { get; }

        bool IsOutOfCompliance { get; }
        bool IsFreeware { get; }
        bool IsUnavailable { get; }

        string Type { get; }
    }
}
