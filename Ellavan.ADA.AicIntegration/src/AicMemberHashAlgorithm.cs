/*
 * Combines member names into one long by XOR-ing each name's hash code into a value starting at
 * zero, so order does not matter.
 */
namespace Ellavan.ADA.AicIntegration
{
    internal interface IAicMemberHashAlgorithm
    {
        void ComputeHash(string name);
        long Hash { get; }
    }

    internal class AicMemberHashAlgorithm: IAicMemberHashAlgorithm
    {
        private long _hash;

        public AicMemberHashAlgorithm()
        {
            SetHash(0);
        }

        public long Hash => _hash;

        private void SetHash(long hash)
        {
            _hash = hash;
        }

        public void ComputeHash(string name)
        {
            // XOR makes a name added twice cancel out; a null name throws.
            SetHash(Hash ^ name.GetHashCode());
        }
    }
}
