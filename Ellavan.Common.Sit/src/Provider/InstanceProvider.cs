/*
 * Always returns the single instance given to the constructor, which may be null.
 */
namespace Ellavan.Common.Sit.Provider
{
    public class InstanceProvider<T> : IProvider<T>
    {
        readonly T _instance;

        public InstanceProvider(T instance)
        {
            _instance = instance;
        }

        public T Get()
        {
            return _instance;
        }
    }
}
