// Stand-in for System.Management.Automation.PSObject and its member classes: a PSObject wraps a .NET
// object and adapts its public instance properties and fields, as PowerShell's .NET adapter does.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace System.Management.Automation
{
    public class PSObject
    {
        private readonly object _baseObject;
        private readonly PSMemberInfoCollection<PSPropertyInfo> _properties;
        private readonly PSMemberInfoCollection<PSMemberInfo> _members;

        public PSObject(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            _baseObject = obj is PSObject wrapped ? wrapped.BaseObject : obj;
            _properties = new PSMemberInfoCollection<PSPropertyInfo>(() => PSProperty.Adapt(_baseObject));
            _members = new PSMemberInfoCollection<PSMemberInfo>(() => PSProperty.Adapt(_baseObject));
        }

        public object BaseObject => _baseObject;

        public PSMemberInfoCollection<PSPropertyInfo> Properties => _properties;

        /// <summary>All members; this stand-in adapts no methods, so they are the properties.</summary>
        public PSMemberInfoCollection<PSMemberInfo> Members => _members;

        public override string ToString()
        {
            return _baseObject.ToString();
        }
    }

    public abstract class PSMemberInfo
    {
        public abstract string Name { get; }

        public abstract object Value { get; set; }
    }

    public abstract class PSPropertyInfo : PSMemberInfo
    {
    }

    /// <summary>A public property or field of the base object.</summary>
    internal sealed class PSProperty : PSPropertyInfo
    {
        private readonly object _target;
        private readonly MemberInfo _member;

        private PSProperty(object target, MemberInfo member)
        {
            _target = target;
            _member = member;
        }

        public override string Name => _member.Name;

        public override object Value
        {
            get
            {
                return _member is PropertyInfo p ? p.GetValue(_target, null) : ((FieldInfo)_member).GetValue(_target);
            }
            set
            {
                if (_member is PropertyInfo p)
                {
                    p.SetValue(_target, value, null);
                }
                else
                {
                    ((FieldInfo)_member).SetValue(_target, value);
                }
            }
        }

        internal static IEnumerable<PSPropertyInfo> Adapt(object target)
        {
            var type = target.GetType();
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0).Cast<MemberInfo>();
            var fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
            return properties.Concat(fields).Select(m => (PSPropertyInfo)new PSProperty(target, m));
        }
    }

    public class PSMemberInfoCollection<T> : IEnumerable<T> where T : PSMemberInfo
    {
        private readonly Func<IEnumerable<T>> _members;

        internal PSMemberInfoCollection(Func<IEnumerable<T>> members)
        {
            _members = members;
        }

        /// <summary>Names match without regard to case; a missing member gives null.</summary>
        public T this[string name]
        {
            get { return _members().FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _members().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
