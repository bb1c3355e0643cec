/*
 * Base class giving entities an IsNew flag that starts false and that subclasses may override.
 */
namespace Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions
{
    public abstract class Entity
    {
        private bool _new;

        public virtual bool IsNew
        {
            get { return _new; }
            set { _new = value; }
        }
    }
    
}
