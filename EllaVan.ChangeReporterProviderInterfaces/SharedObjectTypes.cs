// Part of EllaVan.ChangeReporterProviderInterfaces, written from the providers that use it (092 FS,
// 155 SQL): the kinds of shared object (e.g. shares) a second-generation provider lists, each with its
// name and icon, for the console to show.
using System.Collections.Generic;
using System.Drawing;

namespace EllaVan.ChangeReporterProviderInterfaces
{
    public class ISharedObjectType
    {
        public ISharedObjectType(string name, Icon icon)
        {
            Name = name;
            Icon = icon;
        }

        /// <summary>A shared object type named by its managed-object type's id (155: domain controllers).</summary>
        public ISharedObjectType(string name, string managedObjectTypeGuid)
        {
            Name = name;
            ManagedObjectTypeGuid = managedObjectTypeGuid;
        }

        public string Name { get; }
        public Icon Icon { get; }
        public string ManagedObjectTypeGuid { get; }
    }

    public interface ISharedObjectTypes
    {
        List<ISharedObjectType> SharedObjectTypes { get; }
    }
}
