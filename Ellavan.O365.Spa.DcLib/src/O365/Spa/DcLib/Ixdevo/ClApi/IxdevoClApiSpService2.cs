/*
 * Turns a DataChecker XML reply into classified documents by overriding the base service's
 * ConvertDocuments hook. It makes one document per Classification entry under Results/Result. Each
 * entry yields a Document from its URL, match count and optional site GUID, along with the entry's
 * distinct taxonomies with their paths and its last-modified time.
 */
using Ellavan.Common.DcLib;
using Ellavan.Common.DcLib.Ixdevo.ClApi;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Ellavan.O365.Spa.DcLib.Ixdevo.ClApi
{
    public class IxdevoClApiSpService2: IxdevoClApiService2<Document>
    {
        public IxdevoClApiSpService2(IxdevoConnection conn, Ellavan.Common.SitLib.Utils.ILog trace) : base(conn, trace)
        {
        }

        protected override ICollection<Common.DcLib.Ixdevo.ClassifiedDocument<Document>> ConvertDocuments(XmlDocument xd)
        {
            var classifiedDocuments = new List<Common.DcLib.Ixdevo.ClassifiedDocument<Document>>();

            foreach (Navigator r in new Navigator(xd.SelectSingleNode("DataChecker"))["Results"]["Result"]["Classification"])
            {
                string url = r["Url"].Value;
                // A non-numeric MatchCount makes int.Parse throw, so the whole conversion fails
                // rather than skipping the entry.
                int matchesCount = int.Parse(r["MatchCount"].Value);
                // A missing SiteGuidId and a value that Guid.TryParse rejects both give null
                // rather than an exception.
                Guid? siteGuid = r["SiteGuidId"] == null ? default(Guid?) : Guid.TryParse(r["SiteGuidId"].Value, out var tmpGuid) ? new Guid?(tmpGuid) : default;
                // With AssumeUniversal, a timestamp lacking an offset is read as UTC, and the
                // returned DateTime is in local time.
                var aad = DateTime.Parse(r["LastModifiedTime"].Value, null, DateTimeStyles.AssumeUniversal);

                var taxons = new Dictionary<int, Taxonomy>();
                foreach (Navigator t in r["Taxonomies"])
                {
                    int taxonId = int.Parse(t["TaxonomyId"].Value);
                    // Only the first entry for each TaxonomyId is kept, with its path: ids 5, 7, 5
                    // give two taxonomies.
                    if (!taxons.ContainsKey(taxonId))
                    {
                        taxons.Add(taxonId, new Taxonomy(t["TaxonomyPath"].Value, taxonId));
                    }
                }

                classifiedDocuments.Add(new Common.DcLib.Ixdevo.ClassifiedDocument<Document>(new Document(matchesCount,url, siteGuid), taxons.Values, aad));
            }
            return classifiedDocuments;
        }
    }
}
