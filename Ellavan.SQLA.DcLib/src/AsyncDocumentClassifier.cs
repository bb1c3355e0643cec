/*
 * Adapts a classifier service's Begin/End asynchronous pattern to classify document queries.
 * BeginClassify wraps each query as an MsSqlDocument, starts the service call, and returns a
 * wrapper that holds the service's result together with the original queries. The caller's
 * callback receives the same kind of wrapper. Abort and EndClassify accept only that wrapper and
 * unwrap it for the service. EndClassify then hands each query its taxonomy list by position.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.DcLib;
using Ellavan.SQLA.DcLib.Core;
using Ellavan.SQLA.DcLib.Services;
using Ellavan.SQLA.DcLib.Services.Model;

internal sealed class AsyncDocumentClassifier : IDocumentClassifier<VelleNoSqlDocumentQuery>
{
    public void Abort(IAsyncResult result)
    {
        var asyncResult = result as ClassifyAsyncResult;
        if (asyncResult == null)
            throw new ArgumentOutOfRangeException("result", result.GetType(), null);

        _classifierService.Abort(asyncResult.GetInnerResult());
    }

    public IAsyncResult BeginClassify(IEnumerable<VelleNoSqlDocumentQuery> documents, AsyncCallback asyncCallback, object data)
    {
        // The callback is wrapped so the caller receives a ClassifyAsyncResult that EndClassify
        // will accept; a null callback stays null.
        var serviceResult = _classifierService.BeginClassify(_access, CreateList(documents), asyncCallback == null ? null : (AsyncCallback)(inner => asyncCallback(new ClassifyAsyncResult(inner, documents))), data);
        // This is a second wrapper around the same inner result, so either wrapper works with
        // EndClassify.
        return new ClassifyAsyncResult(serviceResult,  documents);
    }

    public void EndClassify(IAsyncResult result)
    {
        var asyncResult = result as ClassifyAsyncResult;
        if (asyncResult == null)
            throw new ArgumentOutOfRangeException("result", result.GetType(), null);

        var taxonomies = _classifierService.EndClassify(asyncResult.GetInnerResult());

        // Taxonomy lists are matched to queries by index, so the documents sequence must enumerate
        // in the same order here as it did in CreateList.
        var i = 0;
        // Each service taxonomy is copied into the common Taxonomy type, keeping its Name and
        // BitId.
        foreach (var doc in asyncResult.GetQueries())
            doc.Classify(new List<Ellavan.SQLA.DcLib.Services.Model.Taxonomy>(taxonomies[i++]).ConvertAll(t => new Ellavan.Common.DcLib.Taxonomy(t.Name, t.BitId)));
    }

    public AsyncDocumentClassifier(object access, VelleNoSqlDocumentClassifierService classifier)
    {
        _access = access;
        _classifierService = classifier;
    }

    static IList<MsSqlDocument> CreateList(IEnumerable<VelleNoSqlDocumentQuery> docPackages)
    {
        VelleNoSqlDocumentQuery docPackage = null;

        var items = new List<MsSqlDocument>();
        foreach (VelleNoSqlDocumentQuery pkg in docPackages)
        {
            docPackage = pkg;
            items.Add(new MsSqlDocument(docPackage));
        }
        return items;
    }

    readonly VelleNoSqlDocumentClassifierService _classifierService;
    readonly object _access;

    sealed class ClassifyAsyncResult : IAsyncResult
    {
        readonly IAsyncResult _result;
        readonly IEnumerable<IDocumentQuery> _queries;

        public ClassifyAsyncResult(IAsyncResult result, IEnumerable<IDocumentQuery> queries)
        {
            _result = result;
            _queries = queries;
        }

        public IAsyncResult GetInnerResult()
        {
            return _result;
        }

        public IEnumerable<IDocumentQuery> GetQueries()
        {
            return _queries;
        }

        public bool IsCompleted
        {
            // Every member forwards to the inner service result, so completion and waiting track
            // the service call itself.
            get { return GetInnerResult().IsCompleted; }
        }

        public System.Threading.WaitHandle AsyncWaitHandle
        {
            get { return GetInnerResult().AsyncWaitHandle; }
        }

        public object AsyncState
        {
            get { return GetInnerResult().AsyncState; }
        }

        public bool CompletedSynchronously
        {
            get { return GetInnerResult().CompletedSynchronously; }
        }
    }
}
