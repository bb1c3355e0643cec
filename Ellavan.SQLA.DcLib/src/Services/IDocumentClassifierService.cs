/*
 * Defines a session-bound WCF contract that classifies a batch of documents asynchronously through
 * the Begin/End pattern.
 */
using System.Collections.Generic;
using System.ServiceModel;

using Model = Ellavan.SQLA.DcLib.Services.Model;

namespace Ellavan.SQLA.DcLib.Services
{
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IDocumentClassifierService<T> where T : Model.Document
    {
        /// <summary>
        /// With AsyncPattern, WCF treats BeginClassify and EndClassify as a single Classify
        /// operation, so the client calls Begin, then End with the returned IAsyncResult to get the
        /// taxonomy collections.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        System.IAsyncResult BeginClassify(
            object classifierRef, 
            IList<T> docList, 
            System.AsyncCallback cb, 
            object state
            );

        IList<ICollection<Model.Taxonomy>> EndClassify(System.IAsyncResult iar);
        void Abort(System.IAsyncResult iar);
    }
}
