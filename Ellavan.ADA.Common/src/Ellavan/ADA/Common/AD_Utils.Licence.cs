namespace Ellavan.ADA.Common
{
    /// <summary>
    /// Edition and stored-value helpers of AD_Utils and ADSnaps_Shared_functions, written from their callers.
    /// The product's licence store and its string encoding are not in the tree: no full licence can be found
    /// here, so the full-version checks answer false (the limits of the other edition stay in force), and
    /// DecodeString decodes nothing.
    /// </summary>
    public static partial class AD_Utils
    {
        /// <summary>True only with a full licence of the product; none is known here.</summary>
        public static bool IsFullVersion(string productCode)
        {
            return false;
        }

        /// <summary>Stand-in for the product's string decoder: decodes nothing, returns the text as stored.</summary>
        public static string DecodeString(string text)
        {
            return text;
        }

        /// <summary>The dump form of an octet-string value: its hexadecimal text as read.</summary>
        public static string Octet2ADDumper(string hexValue)
        {
            return hexValue;
        }
    }

    public static partial class ADSnaps_Shared_functions
    {
        /// <summary>True only with a full licence of the change reporter; none is known here.</summary>
        public static bool IsFullVersion_ADCR()
        {
            return AD_Utils.IsFullVersion(EllavanLists.FileFolderOperations.GetProviderProductCode());
        }

        /// <summary>The extension of the Exchange change dumps (EcrGlobals.DumpFileExt).</summary>
        public static string ecr_globals_DumpFileExt()
        {
            return EcrDumpFileExtension;
        }

        private const string EcrDumpFileExtension = "ecr_globals_DumpFileExt";
    }
}
