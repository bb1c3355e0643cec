// Part of Ellavan.AuditCore, the product's core, missing from the tree and written from its callers.
using System;
using System.Globalization;
using System.Linq;

namespace Ellavan.AuditCore
{
    /// <summary>
    /// An attribute held by a node. The getters convert with the invariant culture: numbers, bools
    /// and text convert to one another, text parses as a Guid, and an array getter reads a scalar
    /// as a one-element array. What cannot convert throws. An empty attribute reads as "" and as no
    /// other type.
    /// </summary>
    public sealed class ACNodeAttribute : IACNodeAttribute
    {
        internal ACNodeAttribute(string name, AttributeType type, object value)
        {
            Name = name ?? string.Empty;
            Set(type, value);
        }

        public string Name { get; }
        public string GetName() => Name;
        public AttributeType ValueType { get; private set; }
        public object Value { get; private set; }
        public AttributeType GetValueType() => ValueType;
        public bool Empty => ValueType == AttributeType.None;

        internal void Set(AttributeType type, object value)
        {
            if (value == null && type != AttributeType.None)
                throw new ArgumentNullException(nameof(value), "Attribute '" + Name + "' has no value.");
            ValueType = type;
            Value = value is Array array ? array.Clone() : value;
        }

        internal ACNodeAttribute Copy() => new ACNodeAttribute(Name, ValueType, Value);

        public void SetValue(string value) => Set(AttributeType.String, value);

        public string GetString() => ToText(Value);
        public bool GetBool() => (bool)To(Value, typeof(bool));
        public int GetInt32() => (int)To(Value, typeof(int));
        public long GetInt64() => (long)To(Value, typeof(long));
        public uint GetUInt32() => (uint)To(Value, typeof(uint));
        public ulong GetUInt64() => (ulong)To(Value, typeof(ulong));
        public Guid GetGuid() => (Guid)To(Value, typeof(Guid));
        public byte[] GetBinary() => (byte[])((byte[])To(Value, typeof(byte[]))).Clone();
        public string[] GetMVString() => Many(ToText);
        public int[] GetMVInt32() => Many(v => (int)To(v, typeof(int)));
        public long[] GetMVInt64() => Many(v => (long)To(v, typeof(long)));
        public bool[] GetMVBool() => Many(v => (bool)To(v, typeof(bool)));
        public Guid[] GetMVGuid() => Many(v => (Guid)To(v, typeof(Guid)));

        private T[] Many<T>(Func<object, T> convert)
        {
            return Value is Array array && !(Value is byte[]) ? array.Cast<object>().Select(convert).ToArray() : new[] { convert(Value) };
        }

        private static string ToText(object value)
        {
            if (value is byte[] bytes)
                return Convert.ToBase64String(bytes);
            if (value is Array array)
                return string.Join(";", array.Cast<object>().Select(ToText));
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static object To(object value, Type type)
        {
            if (value != null && value.GetType() == type)
                return value;
            if (value is string text && type == typeof(Guid))
                return Guid.Parse(text);
            if (value == null || value is Guid || value is Array || type == typeof(Guid) || type == typeof(byte[]))
                throw new InvalidCastException("Attribute value of type " + (value?.GetType().Name ?? "none") + " cannot be read as " + type.Name + ".");
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
