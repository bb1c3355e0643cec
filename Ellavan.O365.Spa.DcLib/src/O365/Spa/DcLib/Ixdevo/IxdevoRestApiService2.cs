/*
 * Does the same conversion as the ClApi service, but for the REST reply rooted at
 * ScanClassificationResult. It uses plain XmlNode indexers instead of Navigator, and records each
 * taxonomy by id with a null path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Ellavan.Common.DcLib;
using Ellavan.Common.DcLib.Ixdevo.RestApi;

namespace Ellavan.O365.Spa.DcLib.Ixdevo
{
    public class IxdevoRestApiService2: IxdevoRestApiService2<Document>
    {
        public IxdevoRestApiService2(IxdevoConnection conn, Ellavan.Common.SitLib.Utils.ILog trace) : base(conn, trace)
        {
        }

        protected override ICollection<Common.DcLib.Ixdevo.ClassifiedDocument<Document>> ConvertDocuments(XmlDocument xd)
        {
            var classifiedDocuments = new List<Common.DcLib.Ixdevo.ClassifiedDocument<Document>>();

            // Every child node of Result is read as one entry, whatever its name. A missing
            // ScanClassificationResult, Results or Result element makes the indexer return null
            // and the loop throw.
            foreach (XmlNode r in xd["ScanClassificationResult"]["Results"]["Result"].ChildNodes)
            {
                string url = r["Url"].InnerText;
                int matchesCount = int.Parse(r["MatchCount"].InnerText);
                // A missing SiteGuidId and an unparsable one both give null.
                Guid? siteGuid = r["SiteGuidId"]==null? default(Guid?) : Guid.TryParse(r["SiteGuidId"].InnerText, out var tmpGuid) ? new Guid?(tmpGuid) : default;
                // A timestamp lacking an offset is read as UTC, and the result is returned in
                // local time.
                var aad = DateTime.Parse(r["LastModifiedTime"].InnerText, null, DateTimeStyles.AssumeUniversal);

                var taxons = new Dictionary<int, Taxonomy>();
                foreach (XmlNode t in r["Taxonomies"].ChildNodes)
                {
                    int taxonId = int.Parse(t["TaxonomyId"].InnerText);
                    // Duplicate TaxonomyIds collapse to one entry, so ids 3, 3 give one taxonomy.
                    if (!taxons.ContainsKey(taxonId))
                    {
                        // The path is passed as null, so taxonomies from this service carry only
                        // their id.
                        taxons.Add(taxonId, new Taxonomy(null, taxonId));
                    }
                }

                classifiedDocuments.Add(new Common.DcLib.Ixdevo.ClassifiedDocument<Document>(new Document(matchesCount, url, siteGuid), taxons.Values, aad));
            }
            return classifiedDocuments;
        }
    }
}
