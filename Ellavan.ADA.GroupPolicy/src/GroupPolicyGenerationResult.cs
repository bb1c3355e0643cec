/*
 * Two-valued outcome of a generation: Success is zero and Failure is one.
 */
namespace Ellavan.ADA.GroupPolicy
{
    public enum GroupPolicyGenerationResult
    {
        Success = 0x0,
        Failure = 0x1
    }
}
