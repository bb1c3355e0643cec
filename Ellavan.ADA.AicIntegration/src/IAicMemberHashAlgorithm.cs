/*
 * Computes a hash from a member id and exposes it as a long.
 */
namespace Ellavan.ADA.AicIntegration
{
    internal interface IAicMemberHashAlgorithm
    {
        long Hash { get; }

        void ComputeHash(string memberId);
    }
}
