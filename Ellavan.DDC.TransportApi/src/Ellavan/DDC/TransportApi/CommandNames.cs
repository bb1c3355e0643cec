namespace Ellavan.DDC.TransportApi
{
    /// <summary>
    /// Names of the commands the transport service answers (the request node's name).
    /// </summary>
    public static class CommandNames
    {
        public const string ReadSources = "ReadSources";
        public const string ReadSourcesChildren = "ReadSourcesChildren";
        public const string ReadTaxonomies = "ReadTaxonomies";
        public const string ReadContainerStats = "ReadContainerStats";
        public const string ReadSourcesStat = "ReadSourcesStat";
        public const string ReadSensitiveDocuments = "ReadSensitiveDocuments";
    }
}
