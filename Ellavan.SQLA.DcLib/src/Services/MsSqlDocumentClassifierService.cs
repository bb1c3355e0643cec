/*
 * Adapts a WCF-hosted, single-instance classifier service so callers can classify lists of
 * MsSqlDocument through the asynchronous Begin/End pattern. BeginClassify sets aside one result
 * slot per document, wraps each document in an adapter whose Classify callback fills that slot,
 * and starts the classifier returned by GetClassifier. The returned ClassifyAsyncResult carries
 * the inner result, the classifier reference and the shared slot array. EndClassify and Abort need
 * that same wrapper, so they can look up the same classifier and finish or cancel the inner
 * operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Ellavan.Common.DcLib;
using Ellavan.SQLA.DcLib.Core;
using Ellavan.SQLA.DcLib.Services.Model;
using Taxonomy = Ellavan.SQLA.DcLib.Services.Model.Taxonomy;

namespace Ellavan.SQLA.DcLib.Services
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, AddressFilterMode = AddressFilterMode.Any)]
    public abstract class MsSqlDocumentClassifierService
        : VelleNoSqlDocumentClassifierService
    {

        /// <summary>
        /// Resolves the classifier for a caller-supplied reference; Abort and EndClassify call this
        /// again with the reference kept in the wrapper, so a given reference is expected to
        /// resolve to the same classifier.
        /// </summary>
        protected abstract IDocumentClassifier<VelleNoSqlDocumentQuery> GetClassifier(object classifierRef);

        public void Abort(IAsyncResult iar)
        {
            // Only wrappers produced by BeginClassify carry the classifier reference and inner
            // result, so any other IAsyncResult is rejected.
            var classifier = iar as ClassifyAsyncResult;
            if (classifier == null)
                throw new ArgumentOutOfRangeException(
                    nameof(iar),
                    iar.GetType(),
                    null);
            GetClassifier(classifier.GetClassifierRef()).Abort(classifier.GetInnerResult());
        }
        public IAsyncResult BeginClassify(object classifierRef, IList<MsSqlDocument> docList, AsyncCallback cb, object state)
        {
            // Slot i belongs to docList[i] and stays null until the classifier reports taxonomies
            // for that document.
            var tax = new ICollection<Taxonomy>[docList.Count];
            return
                new ClassifyAsyncResult(
                    GetClassifier(classifierRef).BeginClassify(AsDocumentQuery(tax, docList), cb == null ? null : (AsyncCallback)(inner => cb(new ClassifyAsyncResult(inner, classifierRef, tax))), state),
                    classifierRef,
                    tax);
        }
        public IList<ICollection<Taxonomy>> EndClassify(IAsyncResult iar)
        {
            var classifier = iar as ClassifyAsyncResult;
            if (classifier == null)
                throw new ArgumentOutOfRangeException(
                    nameof(iar),
                    iar.GetType(),
                    null);
            // Finishing the inner operation comes first so the slots are filled before they are
            // copied out.
            GetClassifier(classifier.GetClassifierRef()).EndClassify(classifier.GetInnerResult());
            return classifier.GetTaxonomyResults();
        }

        /// <summary>
        /// Lazy iterator: each document is wrapped only when the classifier enumerates the
        /// sequence.
        /// </summary>
        private static IEnumerable<VelleNoSqlDocumentQuery> AsDocumentQuery(ICollection<Taxonomy>[] t, IList<MsSqlDocument> docs )
        {
            for (var i = 0; i < docs.Count; i++) {
                // The for-loop variable is shared across iterations, so without this copy every
                // callback would write to the slot at docs.Count.
                var index = i;
                yield return new DocumentQueryAdapter(docs[i],
                    taxonomies => {
                        // Copies the reported taxonomies and converts each to the model Taxonomy
                        // type with an explicit cast.
                        t[index] = new List<global::Ellavan.Common.DcLib.Taxonomy>(taxonomies).ConvertAll(tax => (Taxonomy) tax);
                    });
            }
        }

        private class ClassifyAsyncResult : IAsyncResult
        {
            private readonly IAsyncResult wrappedIar;
            /// <summary>
            /// Same array instance the adapters write into, so results written after construction
            /// are visible here.
            /// </summary>
            protected readonly ICollection<Taxonomy>[] Taxonomies;
            private readonly object classifierRef;

            public ClassifyAsyncResult(IAsyncResult iar, object classifierRef, ICollection<Taxonomy>[] tax)
            {
                wrappedIar = iar;
                this.classifierRef = classifierRef;
                Taxonomies = tax;
            }

            public IAsyncResult GetInnerResult() => wrappedIar;

            /// <summary>
            /// Returns a snapshot list; later writes to the array do not change it.
            /// </summary>
            public IList<ICollection<Taxonomy>> GetTaxonomyResults() => new List<ICollection<Taxonomy>>(Taxonomies);

            public object GetClassifierRef() => classifierRef;

            #region IAsyncResult implementation

            /// <summary>
            /// Every IAsyncResult member delegates to the wrapped inner result.
            /// </summary>
            public bool IsCompleted => GetInnerResult().IsCompleted;

            public System.Threading.WaitHandle AsyncWaitHandle => GetInnerResult().AsyncWaitHandle;

            public object AsyncState => GetInnerResult().AsyncState;

            public bool CompletedSynchronously => GetInnerResult().CompletedSynchronously;
            #endregion
        }

        /// <summary>
        /// Exposes an MsSqlDocument's location and timestamp fields read-only and routes the
        /// classifier's answer to the owning slot.
        /// </summary>
        private class DocumentQueryAdapter : VelleNoSqlDocumentQuery
        {
            private readonly MsSqlDocument document;
            private readonly Action<ICollection<global::Ellavan.Common.DcLib.Taxonomy>> classifyAction;

            public DocumentQueryAdapter(MsSqlDocument doc, Action<ICollection<global::Ellavan.Common.DcLib.Taxonomy>> classifyAct)
            {
                this.document = doc;
                this.classifyAction = classifyAct;
            }
            public string Instance => this.document.Instance;

            public string Database => this.document.Database;

            public string Schema => this.document.Schema;

            public string Table => this.document.Table;

            public int? DatabaseId => this.document.DatabaseId;

            public int? SchemaId => this.document.SchemaId;

            public int? TableId => this.document.TableId;

            public TimeSpan TimeStampRange => this.document.TimeStampRange;

            public DateTime TimeStamp => this.document.TimeStamp;

            public void Classify(ICollection<global::Ellavan.Common.DcLib.Taxonomy> taxonomies)
            {
                this.classifyAction(taxonomies);
            }
        }
    }
}
