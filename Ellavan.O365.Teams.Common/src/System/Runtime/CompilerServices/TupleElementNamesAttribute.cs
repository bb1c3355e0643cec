/*
 * An attribute that carries a list of tuple element names. The parameterless constructor gives an
 * empty list, and the array constructor keeps the array it is passed as that list.
 */
using System;
using System.Collections.Generic;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class TupleElementNamesAttribute : Attribute
    {
        private IList<string> _transformNames;

        public TupleElementNamesAttribute()
        {
            Initialize(new string[] { });
        }
        
        /// <summary>
        /// The array is stored as given, not copied, so a null stays null and the list returned is
        /// the caller's own array, fixed in size.
        /// </summary>
        public TupleElementNamesAttribute(string[] transformNames)
        {
            Initialize(transformNames);
        }
        
        public IList<string> TransformNames
        {
            get { return _transformNames; }
        }

        void Initialize(IList<string> transformNames)
        {
            _transformNames = transformNames;
        }
    }
}
