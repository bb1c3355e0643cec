using System;
using Ellavan.Common.Services.IO;

namespace Ellavan.Common.Services
{
    /// <summary>
    /// Missing from the tree; written from its callers (102's snapshot and Teams maps): a text
    /// converter made of two functions. Without a serializing function only reading is possible,
    /// and ConvertToString throws NotSupportedException.
    /// </summary>
    public class ObjectTextConverterWrap<T> : IObjectTextConverter<T>
    {
        private readonly Func<string, T> _fromString;
        private readonly Func<T, string> _toString;

        public ObjectTextConverterWrap(Func<string, T> fromString, Func<T, string> toString = null)
        {
            _fromString = fromString;
            _toString = toString;
        }

        public string ConvertToString(T obj)
        {
            if (_toString == null)
                throw new NotSupportedException("This converter only reads objects from text.");
            return _toString(obj);
        }

        public T ConvertFromString(string str)
        {
            return _fromString(str);
        }
    }
}
