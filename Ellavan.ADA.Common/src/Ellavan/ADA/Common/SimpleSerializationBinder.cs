using System;
using System.Runtime.Serialization;

namespace Ellavan.ADA.Common
{
    /// <summary>
    /// Written from its caller (ADChangeElem.DeepCopy): resolves each serialized type by the type and
    /// assembly names the stream holds.
    /// </summary>
    public class SimpleSerializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            return Type.GetType(typeName + ", " + assemblyName, true);
        }
    }
}
