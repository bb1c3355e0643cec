/*
 * Supplies the System.Runtime.CompilerServices attribute that holds the element names of tuple
 * types on fields, properties, parameters, return values, classes and structs.
 */
using System.Collections.Generic;

namespace System.Runtime.CompilerServices {
    [AttributeUsage(AttributeTargets.Field
        | AttributeTargets.Property
        | AttributeTargets.Parameter
        | AttributeTargets.ReturnValue
        | AttributeTargets.Class
        | AttributeTargets.Struct,
        AllowMultiple = false)]
    public sealed class TupleElementNamesAttribute : Attribute {
        IList<string> transformNames;

        /// <summary>
        /// The parameterless form stores an empty name list.
        /// </summary>
        public TupleElementNamesAttribute()
            : this(new string[0]) { }

        /// <summary>
        /// Stores the given array itself as the name list.
        /// </summary>
        public TupleElementNamesAttribute(string[] transformNames) {
            Init(transformNames);
        }

        public IList<string> TransformNames {
            get { return transformNames; }
        }

        void Init(IList<string> transformNames) {
            this.transformNames = transformNames;
        }
    }
}
