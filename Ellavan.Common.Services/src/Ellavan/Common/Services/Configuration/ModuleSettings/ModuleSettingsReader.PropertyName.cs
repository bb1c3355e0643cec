using System.Reflection;

namespace Ellavan.Common.Services.Configuration.ModuleSettings
{
    public partial class ModuleSettingsReader
    {
        /// <summary>
        /// The element that holds a setting is named after its property.
        /// </summary>
        private static string GetPropertyName(PropertyInfo property)
        {
            return property.Name;
        }
    }
}
