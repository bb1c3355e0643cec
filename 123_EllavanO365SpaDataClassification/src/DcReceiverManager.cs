using Ellavan.O365.Spa.Core.DataClassification;

namespace Ellavan.O365.Spa.DataClassification
{
    /// <summary>
    /// Supplies the document omit list implementation used by the shared manager base.
    /// </summary>
    public class DcReceiverManager : DcReceiverManagerBase<SpDocumentOmitList>
    {
        protected override SpDocumentOmitBase<SpDocumentOmitList> CreateDocumentOmit()
        {
            return new SpDocumentOmit();
        }
    }
}
