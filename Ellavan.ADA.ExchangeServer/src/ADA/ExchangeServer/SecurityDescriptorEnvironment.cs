using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using Ellavan.ADA.ExchangeServer.ExchangeSecurityDescriptor;
using Ellavan.Common.Services.Serialization.Deserialized;

namespace Ellavan.ADA.ExchangeServer
{
    /// <summary>
    /// Keeps the bytes of the first member whose name holds "SecurityDescriptor" and whose value is
    /// an array of bytes, and turns them into the Windows security descriptor they carry.
    /// </summary>
    public class SecurityDescriptorEnvironment : RuntimeEnvironment
    {
        private byte[] descriptor;

        public override void Evaluate(DeserializedMember instance)
        {
            if (descriptor != null || instance.Name == null
                || instance.Name.IndexOf("SecurityDescriptor", StringComparison.OrdinalIgnoreCase) < 0)
            {
                return;
            }

            var array = instance.Value as DeserializedClass;
            if (array == null)
            {
                return;
            }

            var bytes = new List<byte>();
            foreach (DeserializedInstance element in array.Members)
            {
                var value = (element as DeserializedMember)?.Value as DeserializedPrimitive;
                if (!(value?.Value is byte))
                {
                    return;
                }
                bytes.Add((byte)value.Value);
            }
            descriptor = bytes.ToArray();
        }

        /// <summary>
        /// Null when no descriptor was found or its bytes do not parse.
        /// </summary>
        public RawSecurityDescriptor GetRawSecurityDescriptor()
        {
            string sddl;
            if (descriptor == null || !SecurityDescriptorParser.TryParse(descriptor, out sddl))
            {
                return null;
            }
            return new RawSecurityDescriptor(sddl);
        }
    }
}
