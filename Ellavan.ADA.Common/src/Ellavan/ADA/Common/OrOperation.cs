/*
 * Logical OR accumulator: Result starts false and stays true once any accumulated value is true.
 */
namespace Ellavan.ADA.Common
{
    public class OrOperation : ILogicOperation
    {
        private bool _result;

        public bool Result
        {
            get { return _result; }
        }

        public void Accumulate(bool value)
        {
            _result |= value;
        }
    }
}
