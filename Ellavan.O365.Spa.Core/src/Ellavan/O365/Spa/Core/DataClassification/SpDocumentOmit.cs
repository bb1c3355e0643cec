/*
 * Concrete omit holder. IsOmitted asks an SpDocumentOmitChecker whether a URL matches the patterns
 * common to every registered omit list, and writes a debug line when it does.
 */
using Ellavan.O365.Spa.DcLib.Core;

namespace Ellavan.O365.Spa.Core.DataClassification
{
    public class SpDocumentOmit : SpDocumentOmitBase<SpDocumentOmitList>, IOmitHolder<SpDocumentOmitList>
    {
        private readonly SpDocumentOmitChecker omitChecker;

        public SpDocumentOmit()
        {
            // Runs after the base constructor, so lockPolicy is already set. Passing it on means
            // the checker's reads and the base's UpdateOmits and RemoveOmits use one lock.
            omitChecker = new SpDocumentOmitChecker(lockPolicy);
        }

        protected static readonly global::Common.Logging.ILog logger = global::Common.Logging.LogManager.GetLogger(LoggerName.Common);

        public override bool IsOmitted(string documentUrl)
        {
            if (omitChecker.IsOmitted(documentUrl, itemToUrlOmitsMap.Values))
            {
                logger.Debug("documentUrl=" + documentUrl);
                return true;
            }

            return false;
        }
    }
}
