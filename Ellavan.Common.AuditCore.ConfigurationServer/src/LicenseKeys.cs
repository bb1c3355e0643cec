/// <summary>
/// Groups the key strings that address license data: attribute names on a license node, product
/// license state keys and server setting keys, plus two paths taken from Constants. Each key is a
/// static readonly string fetched by ResourceStrings.LookupString with a numeric id, so keys are
/// resolved once per nested class, when that class is first initialized. AttributeLicenseInfo reads
/// and writes node attributes through the AttributeNames keys and uses EmptyValue as the stored
/// text for a missing value.
/// </summary>
internal static class LicenseKeys
{
    internal static class LicenseAttributes
    {
        /// <summary>
        /// Copied from Constants when LicenseAttributes is initialized and fixed from then on.
        /// </summary>
        internal static readonly string LicensesNodePath = Ellavan.Common.AuditCore.ConfigurationServer.Constants.LicensesNodePath;

        /// <summary>
        /// Declared public, but reachable only inside the assembly because the enclosing classes
        /// are internal.
        /// </summary>
        public static class AttributeNames
        {
            internal static readonly string CompanyNameKey = ResourceStrings.LookupString(1481535912);
            internal static readonly string SettingKeyAt = ResourceStrings.LookupString(1481535934);
            internal static readonly string SettingKeyAu = ResourceStrings.LookupString(1481535884);
            internal static readonly string ExpirationDateKey = ResourceStrings.LookupString(1481535901);
            internal static readonly string SettingKeyAw = ResourceStrings.LookupString(1481535974);
            internal static readonly string SettingKeyAx = ResourceStrings.LookupString(1481535945);
            internal static readonly string SettingKeyAy = ResourceStrings.LookupString(1481535954);
            internal static readonly string SettingKeyAz = ResourceStrings.LookupString(1481535789);
            internal static readonly string LicenseCountKey = ResourceStrings.LookupString(1481535755);
            internal static readonly string MaintenanceExpirationDateKey = ResourceStrings.LookupString(1481535774);
            /// <summary>
            /// Uses the same lookup id as ProductSettingKeyBl, so both keys come from one resource
            /// entry.
            /// </summary>
            internal static readonly string SettingKeyBc = ResourceStrings.LookupString(1481535870);
            internal static readonly string TypeKey = ResourceStrings.LookupString(1481535811);
            internal static readonly string SettingKeyBe = ResourceStrings.LookupString(1481535838);
            internal static readonly string SettingKeyBf = ResourceStrings.LookupString(1481536161);
            internal static readonly string SubTypeKey = ResourceStrings.LookupString(1481536139);
            /// <summary>
            /// AttributeLicenseInfo's getters compare against this ignoring case, and its setters
            /// write it in place of a null date or count.
            /// </summary>
            internal static readonly string EmptyValue = ResourceStrings.LookupString(1481536133);
        }
    }

    /// <summary>
    /// Each nested class has its own static initialization, so reading a ProductStateKeys field
    /// does not run the lookups for this class's fields, and the reverse.
    /// </summary>
    internal static class ProductLicenseKeys
    {
        /// <summary>
        /// Taken from Constants rather than looked up by id, unlike the other keys in this class.
        /// </summary>
        public static readonly string ProductLicenseStatePath = Ellavan.Common.AuditCore.ConfigurationServer.Constants.ProductLicenseState;
        public static readonly string ProductSettingKeyBj = ResourceStrings.LookupString(1481536009);
        public static readonly string ProductSettingKeyBk = ResourceStrings.LookupString(1481536031);
        public static readonly string ProductSettingKeyBl = ResourceStrings.LookupString(1481535870);
        public static readonly string ProductSettingKeyBm = ResourceStrings.LookupString(1481536098);
        public static readonly string ProductSettingKeyBn = ResourceStrings.LookupString(1481536072);

        public static class ProductStateKeys
        {
            public static readonly string StateKeyBo = ResourceStrings.LookupString(1481536245);
            public static readonly string StateKeyBp = ResourceStrings.LookupString(1481536223);
            public static readonly string StateKeyBq = ResourceStrings.LookupString(1481536032);

            public static class ProductSubStateKeys
            {
                public static readonly string SubStateKeyBr = ResourceStrings.LookupString(1481536149);
                public static readonly string SubStateKeyBs = ResourceStrings.LookupString(1481536231);
            }
        }
    }

    internal static class ServerSettingKeys
    {
        /// <summary>
        /// First access to any of these four keys runs all four lookups, independently of the other
        /// key groups.
        /// </summary>
        internal static readonly string ServerSettingKeyBt = ResourceStrings.LookupString(1481535596);
        internal static readonly string ServerSettingKeyBu = ResourceStrings.LookupString(1481535602);
        internal static readonly string ServerSettingKeyBv = ResourceStrings.LookupString(1481535565);
        internal static readonly string ServerSettingKeyBw = ResourceStrings.LookupString(1481535577);
    }
}
