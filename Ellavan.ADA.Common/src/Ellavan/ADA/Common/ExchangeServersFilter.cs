using System;
using System.Collections;
using Ellavan.ADA.Common.Exchange2010;

namespace Ellavan.ADA.Common
{
    /// <summary>
    /// filter that keeps only Accoung Type property and forgets all others
    /// it is necessary for logging changes applied by Exchange servers
    /// because it puts a property Servers to Exchange server accounts and doesn't
    /// put this property to regular users
    /// </summary>
    public class ExchangeServersFilter : IPropertiesFilter
    {
        /// <summary>
        /// Keeps only the account type property on non-user objects; user objects keep everything.
        /// </summary>
        public void Filter(ADChangeElem elem)
        {
            string name;
            // Keys are copied first because entries are removed from the table while iterating.
            foreach (var propName in new ArrayList(elem.htRWObjProps.Keys))
            {
                //does not touch user, no need to filter out non-acount type for it
                if (elem.strObjectType == NativeADAttributeName.User)
                    continue;
                
                name = (string)propName;
                if (string.Compare(name, NativeADAttributeName.ACCOUNT_TYPE, true) != 0)
                    elem.htRWObjProps.Remove(name);
            }
        }
    }
}
