/*
 * Decides whether a SharePoint document is skipped before upload to SIT, using omit lists held by
 * the base class. SitSpDocumentOmit passes all current lists to SitSpDocumentOmitChecker, which is
 * given the base class's lock policy so reads of list contents are guarded by that same lock.
 */
namespace Ellavan.O365.Spa.Core.DataClassification
{
    using System.Collections.Generic;
    using System.Linq;
    using global::Common.Logging;
    using Ellavan.O365.Spa.DcLib.Core;
    using Ellavan.Spa.Common;

    /// <summary>
    /// Based on Document omits and farm id determines whether to stop document processing (upload to SIT)
    /// </summary>
    public class SitSpDocumentOmit : SpDocumentOmitBase<SitSpDocumentOmitList>, ISpDocumentOmit, IOmitHolder<SitSpDocumentOmitList>
    {
        private readonly SitSpDocumentOmitChecker sitDocumentOmitChecker;
        protected static readonly ILog logger = LogManager.GetLogger(LoggerName.Sit);

        public SitSpDocumentOmit() : base()
        {
            this.sitDocumentOmitChecker = new SitSpDocumentOmitChecker(this.lockPolicy);
        }

        public override bool IsOmitted(string documentUrl)
        {
            var omitted = sitDocumentOmitChecker.IsOmitted(documentUrl, itemToUrlOmitsMap.Values);
            if (omitted)
                logger.Debug("Document is omitted " + documentUrl);

            return omitted;
        }
    }


    /// <summary> Checker is omitted </summary>
    public class SitSpDocumentOmitChecker : ISpDocumentOmitChecker<SitSpDocumentOmitList>
    {
        private readonly ILockPolicy lockPolicy;

        public SitSpDocumentOmitChecker(ILockPolicy lockPolicy)
        {
            this.lockPolicy = lockPolicy;
        }

        public bool IsOmitted(string documentUrl, ICollection<SitSpDocumentOmitList> omitLists)
        {
            // Checks run in order: site-collection omits against the site collection URL, then
            // farm coverage, then document omits against the full URL; the first hit returns true.
            var scUrl = UrlUtils.ExtractSiteCollection(documentUrl);

            // SiteOmits
            if (GetScOmits(omitLists).Any(x => UrlUtils.IsMatchWildcard(x, scUrl)))
                return true;

            // WebOmits
            if (!CheckFarms(scUrl, omitLists))
                return true;

            return GetOmits(omitLists).Any(x => UrlUtils.IsMatchWildcard(x, documentUrl));
        }

        private HashSet<string> GetScOmits(ICollection<SitSpDocumentOmitList> lists)
        {
            var result = new HashSet<string>();

            using (new AutoLock(lockPolicy))
            {
                foreach (var item in lists)
                {
                    // Keeps only patterns present in every list, so a site collection is omitted
                    // only when all lists agree; e.g. lists {a,b} and {b,c} give {b}.
                    var omits = item.ScOmits.Where(x => lists.All(q => q.ScOmits.Contains(x)));
                    result.AddRange(omits);
                }
            }

            return result;
        }

        private HashSet<string> GetOmits(ICollection<SitSpDocumentOmitList> lists)
        {
            var result = new HashSet<string>();

            using (new AutoLock(lockPolicy))
            {
                foreach (var item in lists)
                {
                    // Same intersection rule as GetScOmits, applied to document-level patterns.
                    var omits = item.Omits.Where(x => lists.All(q => q.Omits.Contains(x)));
                    result.AddRange(omits);
                }
            }

            return result;
        }

        private bool CheckFarms(string scUrl, ICollection<SitSpDocumentOmitList> omitLists)
        {
            using (new AutoLock(lockPolicy))
            {
                // True when any list covers all farms or names this site collection explicitly;
                // with no lists this is false, so every document is omitted.
                return omitLists.Any(x => x.AllFarms || x.Include.Contains(scUrl));
            }
        }
    }
}
