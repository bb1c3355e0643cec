// Part of sessioninterfaces, missing from the tree and written from its callers (175
// ManagedAgentsHandler; the change-reporter providers, 090).
namespace sessioninterfaces
{
    public static partial class Shared_Methods
    {
        /// <summary>The names' prefixes of the shared-memory blocks the providers and their engines share (089).</summary>
        public static class FileMappingKeys
        {
            /// <summary>Followed by the managed object's name: set when the ELM engine is to read the event logs' state again.</summary>
            public const string WINDOWS_LOG_FILE_STATE_DATA = "EllaVan_WindowsLogFileStateData_";
        }

        /// <summary>
        /// A managed object's name as WCF passed it (the braces of "{guid}" written as "__") back in
        /// its own form.
        /// </summary>
        public static string ConvertEncodedManObjNameToNormal(string name)
        {
            if (name != null && name.Length >= 4 && name.StartsWith("__") && name.EndsWith("__"))
                return "{" + name.Substring(2, name.Length - 4) + "}";
            return name;
        }

        /// <summary>The product code under which a provider's settings are kept (its name in eSessionProvider, e.g. "EXCR").</summary>
        public static string GetProviderProductCode(eSessionProvider provider)
        {
            return provider.ToString();
        }

        /// <summary>A managed object's name in the form WCF passes it ("{guid}" as "__guid__"), the reverse of ConvertEncodedManObjNameToNormal (004 EventManager).</summary>
        public static string ConvertNormalToEncodedManObjName(string name)
        {
            if (name != null && name.Length >= 2 && name.StartsWith("{") && name.EndsWith("}"))
                return "__" + name.Substring(1, name.Length - 2) + "__";
            return name;
        }

        /// <summary>The subscription file of a managed object's provider, in the product's common data folder.</summary>
        public static string GetProviderSubscriptionFilePath(string managedObjectName, eSessionProvider provider)
        {
            string folder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "EllaVan", "Subscriptions");
            return System.IO.Path.Combine(folder, provider + "_" + ConvertEncodedManObjNameToNormal(managedObjectName) + ".xml");
        }

        /// <summary>The provider with the given order in the console's provider table; undefined when none has it.</summary>
        /// <summary>
        /// Ends the provider's report run when its page stops it (092, 137, 155). The change reporters'
        /// reports are made in the console's own process (ADCRLib.report_create, stopped by the page
        /// through Stop), so there is no other process to end.
        /// </summary>
        public static void Kill_Session_Process(eSessionProvider provider)
        {
        }

        public static eSessionProvider GetProviderEnumByOrder(int order)
        {
            return System.Enum.IsDefined(typeof(eSessionProvider), order) ? (eSessionProvider)order : eSessionProvider.undefined;
        }

        /// <summary>The name of the shared memory channel where the provider's report run writes its progress.</summary>
        public static string GetProviderVariable(eSessionProvider provider)
        {
            return "PB_" + provider;
        }

        /// <summary>The text with its HTML tags taken out.</summary>
        public static string RemoveHTMLTags(string text)
        {
            return text == null ? null : System.Text.RegularExpressions.Regex.Replace(text, "<[^>]*>", string.Empty);
        }

        /// <summary>The licence notice of a provider page: what the licence lacks, with a link to buy one.</summary>
        public static System.Windows.Forms.LinkLabel GetLinkLabel(LicenseType licenseType, eSessionProvider provider)
        {
            System.Windows.Forms.LinkLabel label = new System.Windows.Forms.LinkLabel();
            string link = "Buy a license";
            label.Text = string.Format("The {0} change reporter license is {1}. {2}.", provider, licenseType, link);
            label.Links.Clear();
            label.Links.Add(label.Text.Length - link.Length - 1, link.Length).Name = "Sales";
            return label;
        }

        /// <summary>Opens the sales page of a product (its web code) when the product's settings name one.</summary>
        public static void RunEllaVanSalesURL(string webCode)
        {
            RunUrl(System.Convert.ToString(EllaVanLib.DB_Utils.GetRegistryDBSetting(webCode, "Change Reporter", "SalesURL")));
        }

        /// <summary>Opens the sales page of the product when its settings name one (093).</summary>
        public static void RunEllaVanSalesURL()
        {
            RunEllaVanSalesURL("Change Reporter");
        }

        /// <summary>Opens the support order page of a product when the product's settings name one.</summary>
        public static void RunEllaVanOrderSupportURL(string productCode)
        {
            RunUrl(System.Convert.ToString(EllaVanLib.DB_Utils.GetRegistryDBSetting(productCode, "Change Reporter", "SupportURL")));
        }

        private static void RunUrl(string url)
        {
            if (!string.IsNullOrEmpty(url))
                System.Diagnostics.Process.Start(url);
        }
    }
}
