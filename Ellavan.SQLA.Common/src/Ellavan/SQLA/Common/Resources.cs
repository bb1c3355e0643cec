// Part of Ellavan.SQLA.Common, missing from the tree and written from its caller (152 EventProcessor): the
// library's texts by name, from Resources.resx beside the project.
using System.Resources;

namespace Ellavan.SQLA.Common
{
    public static class Resources
    {
        private static readonly ResourceManager Manager = new ResourceManager("Ellavan.SQLA.Common.Resources", typeof(Resources).Assembly);

        /// <summary>The text of that name, or null when there is none.</summary>
        public static string GetString(string name)
        {
            return Manager.GetString(name);
        }
    }
}
