/*
 * Specialises the generic receiver manager for SpDocumentOmitList: it passes its arguments and the
 * Common logger to the base, and CreateDocumentOmit returns a new SpDocumentOmit on every call.
 */
using Ellavan.O365.Spa.Core.DataClassification;
using Common.Logging;
using Ellavan.O365.Spa.Core;

namespace Ellavan.O365.Spa.DataClassification
{
    public class DcReceiverManager : DcReceiverManagerBase<SpDocumentOmitList>
    {
        public DcReceiverManager(IDcReceiverFactory dcReceiverFactory, string managedObject, string ixdevoVersionsFileName,
            ILockPolicy lockPolicy, bool enableConfigurationLogging)
            : base(dcReceiverFactory, managedObject, ixdevoVersionsFileName, lockPolicy, LogManager.GetLogger(LoggerName.Common), enableConfigurationLogging)
        {
        }

        protected override SpDocumentOmitBase<SpDocumentOmitList> CreateDocumentOmit()
        {
            return new SpDocumentOmit();
        }
    }
}
