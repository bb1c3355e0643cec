/*
 * Describes a source set as an id plus the URL path it starts from. Both values are fixed at
 * construction, and urlStartPath is stored without any parsing or checks.
 */
namespace Ellavan.Common.DcLib.Dto
{
    public class SourceSet
    {
        private readonly long id;
        private readonly string urlStartPath;

        public SourceSet(long id, string urlStartPath)
        {
            this.id = id;
            this.urlStartPath = urlStartPath;
        }

        public long Id
        {
            get
            {
                SourceSet h = this;
                return h.id;
            }
        }

        public string UrlStartPath
        {
            get
            {
                SourceSet h = this;
                return h.urlStartPath;
            }
        }
    }
}
