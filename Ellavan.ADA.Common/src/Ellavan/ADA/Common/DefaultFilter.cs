/*
 * Filter that accepts every object, returning true for any input including null.
 */
namespace Ellavan.ADA.Common
{
    public class DefaultFilter<T> : IFilter<T>
    {
        #region IFilter<T> Members

        public bool Filter(T obj)
        {
            return true;
        }

        #endregion
    }
}
