/*
 * Holds the base URL that IxdevoRestApiReader puts in front of every request link and the
 * credential it attaches to each request; both are fixed at construction.
 */
namespace Ellavan.Common.DcLib.Ixdevo.RestApi
{
    using System.Net;

    public class IxdevoConnectionSettings
    {
        private readonly string _cqsUrl;

        private readonly NetworkCredential _cred;

        public IxdevoConnectionSettings(string cqsUrl, NetworkCredential cred)
        {
            this._cqsUrl = cqsUrl;
            this._cred = cred;
        }

        public string ConceptQSVirtuaDirUrl
        {
            get { return this._cqsUrl; }
        }

        public NetworkCredential Cred
        {
            get { return this._cred; }
        }
    }
}
