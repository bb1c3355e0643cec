/*
 * Rebuilds a Guid from a deserialized object by reading its members _a through _k, the fields that
 * hold a Guid's parts, and passing them to the Guid constructor.
 */
using System;
using System;

namespace Ellavan.Common.Services.Serialization.Deserialized
{
    public static class BinaryDeserializedConverter
    {
        public static Guid ConvertToGuid(DeserializedClass guid)
        {
            // Each part starts at zero, so a member absent from the input leaves that part zero.
            int a = 0;
            short b = 0;
            short c = 0;
            byte d = 0;
            byte e = 0;
            byte f = 0;
            byte g = 0;
            byte h = 0;
            byte i = 0;
            byte j = 0;
            byte k = 0;

            // Names match exactly, other names are skipped, and a repeated name keeps its last
            // value. A matched value that is not a DeserializedPrimitive throws on the cast, and
            // Convert throws OverflowException when the number does not fit the part's type.
            foreach(DeserializedMember member in guid.Members)
            {
                if (member.Name == "_a")
                    a = Convert.ToInt32(((DeserializedPrimitive)member.Value).Value);
                else if (member.Name == "_b")
                    b = Convert.ToInt16(((DeserializedPrimitive)member.Value).Value);
                else if (member.Name == "_c")
                    c = Convert.ToInt16(((DeserializedPrimitive)member.Value).Value);
                else if (member.Name == "_d")
                    d = Convert.ToByte(((DeserializedPrimitive)member.Value).Value);
                else if (member.Name == "_e")
                    e = Convert.ToByte(((DeserializedPrimitive)member.Value).Value);
                else if (member.Name == "_f")
                    f = Convert.ToByte(((DeserializedPrimitive)member.Value).Value);
                else if (member.Name == "_g")
                    g = Convert.ToByte(((DeserializedPrimitive)member.Value).Value);
                else if (member.Name == "_h")
                    h = Convert.ToByte(((DeserializedPrimitive)member.Value).Value);
                else if (member.Name == "_i")
                    i = Convert.ToByte(((DeserializedPrimitive)member.Value).Value);
                else if (member.Name == "_j")
                    j = Convert.ToByte(((DeserializedPrimitive)member.Value).Value);
                else if (member.Name == "_k")
                    k = Convert.ToByte(((DeserializedPrimitive)member.Value).Value);
            }

            // Here a is the first 32 bits, b and c are the next two 16-bit groups, and d through k
            // are the last eight bytes.
            return new Guid(a, b, c, d, e, f, g, h, i, j, k);
        }
    }
}
