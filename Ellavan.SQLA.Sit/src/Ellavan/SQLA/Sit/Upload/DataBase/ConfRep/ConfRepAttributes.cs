using System;

namespace Ellavan.SQLA.Sit.Upload.DataBase.ConfRep
{
    /// <summary>Marks a ConfRepACLType member that is not written to the configuration repository.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ConfRepExcludeAttribute : Attribute
    {
    }

    /// <summary>The text shown for a ConfRepACLType member.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DisplayNameAttribute : Attribute
    {
        public DisplayNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
