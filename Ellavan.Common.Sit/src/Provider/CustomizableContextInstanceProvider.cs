/*
 * Returns the instance mapped to a current context that can be switched at run time. The context
 * is checked against the dictionary in both the constructor and SetContext. An unknown context
 * therefore throws ArgumentException and leaves the previous context in place.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Common.Sit.Provider
{
    public class CustomizableContextInstanceProvider<C, T> : IProvider<T>
    {
        readonly IDictionary<C, T> _dictionary;
        C _context;

        public CustomizableContextInstanceProvider(IDictionary<C, T> contextToInstanceMap, C initalContext)
        {
            _dictionary = Throw.IfNullElseReturn(contextToInstanceMap, ExceptionStrings.Param_instanceCollection);
            SetContext(initalContext);
        }

        public T Get()
        {
            return _dictionary[_context];
        }

        public void SetContext(C context)
        {
            CheckContextExists(context);
            _context = context;
        }

        void CheckContextExists(C x)
        {
            if (!_dictionary.ContainsKey(x))
                throw new ArgumentException(string.Format(ExceptionStrings.Param_Cannotfindprovideridwithspecifiedcontext, x));
        }
    }
}
