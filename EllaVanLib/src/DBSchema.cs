// Part of EllaVanLib, missing from the tree and written from its caller (093 ChangeReporterProvider): where
// the product settings keep a provider's install folder (DB_Utils.GetRegistryDBSetting(null, KeyPath, Value)).
namespace EllaVanLib
{
    public static class DBSchema
    {
        public static readonly string KeyPath = "Change Reporter";
        public static readonly string Value = "InstallPath";
    }
}
