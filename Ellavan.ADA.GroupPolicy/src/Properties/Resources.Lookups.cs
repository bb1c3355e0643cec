// The rest of this assembly's resource class, written from its callers (GPChangeBuilder, the upgrade):
// the names GPChangeBuilder looks up by GetResource (file and folder names of a GPO backup, trace
// and change texts) are hidden in the product; as with the string-decoder stand-ins, nothing is
// decoded and each name is returned as its own text.
namespace Ellavan.ADA.GroupPolicy.Properties
{
    internal partial class Resources
    {
        internal static string GetResource(string name)
        {
            return name;
        }

        internal static string UpgrageScopeError
        {
            get { return ResourceManager.GetString("UpgrageScopeError", resourceCulture); }
        }
    }
}
