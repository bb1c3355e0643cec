/*
 * Immutable description of a scanned resource: its type, path and an optional uri. The constructor
 * throws ArgumentNullException for a null type or path but accepts a null uri. These three values
 * fill the first three columns of each uploaded row.
 */
using System;

namespace Ellavan.Common.SitLib.Upload.DataBase.Aic
{
    public class AicResource
    {
        private readonly string type;
        private readonly string path;
        private readonly string uri;

        public AicResource(string type, string path, string uri)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            this.type = type;

            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            this.path = path;
            this.uri = uri;
        }

        public string Type
        {
            get
            {
                return this.type;
            }
        }

        public string Path
        {
            get
            {
                return this.path;
            }
        }

        public string Uri
        {
            get
            {
                return this.uri;
            }
        }
    }
}
