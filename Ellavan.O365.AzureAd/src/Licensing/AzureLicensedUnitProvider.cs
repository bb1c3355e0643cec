/*
 * Base for catalog lookups: the public Find overloads forward to FindById hooks, which each
 * subclass implements against its own storage, keyed by string id or by Guid.
 */
using System;

namespace Ellavan.O365.AzureAd.Licensing
{
    public abstract class AzureLicensedUnitProvider<T> where T : AzureLicensedUnit
    {
        protected abstract T FindById(string stringId);

        protected abstract T FindById(Guid id);

        public T Find(string stringId)
        {
            T unit = FindById(stringId);
            return unit;
        }

        public T Find(Guid id)
        {
            T unit = FindById(id);
            return unit;
        }
    }
}
