/*
 * Immutable holders for a source's id, URL and optional numeric type, and for a source set's
 * starting URL path, all set only in constructors.
 */
namespace Ellavan.Common.DcLib.Ixdevo
{
    public class Source
    {
        private readonly string name;
        private readonly int id;
        /// <summary>
        /// Stays null when the two-argument constructor is used, so readers of Type must handle a
        /// missing value.
        /// </summary>
        private readonly int? type;

        public Source(int id, string url, int sourceType)
        {
            this.id = id;
            // The URL is kept as the source's name and read back through Name.
            name = url;
            type = sourceType;
        }

        public Source(int id, string url)
        {
            this.id = id;
            name = url;
        }

        public string Name => name;
        public int Id => id;
        public int? Type => type;
    }

    public class SourceSet
    {
        private readonly string urlStartPath;

        public SourceSet(string urlStartPath)
        {
            this.urlStartPath = urlStartPath;
        }

        public string UrlStartPath => urlStartPath;
    }
}
