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

        public string Name { get; }
        public Icon Icon { get; }
    }

    public interface ISharedObjectTypes
    {
        List<ISharedObjectType> SharedObjectTypes { get; }
    }
}
