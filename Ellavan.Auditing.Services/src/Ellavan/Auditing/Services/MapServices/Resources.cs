using System.Globalization;
using System.Resources;

namespace Ellavan.Auditing.Services.MapServices
{
    /// <summary>
    /// Strongly-typed access to MapServices/Resources.resx, which the tree lost with its
    /// generated class. The names are those the writers use; the texts are plain ones written here.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new ResourceManager("Ellavan.Auditing.Services.MapServices.Resources", typeof(Resources).Assembly));

        internal static string txt_WasCommittedEarlier => ResourceManager.GetString("txt_WasCommittedEarlier", CultureInfo.CurrentUICulture);

        internal static string txt_WriteDataToFilePropertiesErr => ResourceManager.GetString("txt_WriteDataToFilePropertiesErr", CultureInfo.CurrentUICulture);
    }
}
