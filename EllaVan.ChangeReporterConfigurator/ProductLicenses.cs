// Part of EllaVan.ChangeReporterConfigurator, written from its caller (092 FSUserControl): the names of
// the links of a provider's licence notice. The notice (sessioninterfaces.Shared_Methods.GetLinkLabel)
// makes only the "Sales" link, the licence one; the product's web addresses for the other two are not
// in the tree, so no link of those names is made here and their addresses are left empty.
namespace EllaVan.ChangeReporterConfigurator
{
    public static class ProductLicenses
    {
        public const string String_GOTO_License = "Sales";
        public const string String_GOTO_Forced_Offline_Help = "ForcedOfflineHelp";
        public const string String_GOTO_EllaVan_Site = "EllaVanSite";
        public const string Web_Site_Support_Forced_Offline_licence = "";
        public const string Web_Site_EllaVan = "";
    }
}
