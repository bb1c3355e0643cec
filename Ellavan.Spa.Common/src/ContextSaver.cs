// Written from its caller (126's TrusteeSidCache, which saves a trustee's SID for its principal):
// the saving half of IContextStorage, beside IContextLoader.
namespace Ellavan.Spa.Common.Saver
{
    /// <summary>Saves the item of a context.</summary>
    public interface IContextSaver<TContext, T>
    {
        void Save(T instance, TContext context);
    }
}
