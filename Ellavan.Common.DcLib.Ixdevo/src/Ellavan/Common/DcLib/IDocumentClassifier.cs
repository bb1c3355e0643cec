/*
 * Declares asynchronous, abortable classification of a batch of timestamped document queries, each
 * of which accepts a collection of Taxonomy values through Classify.
 */
#region Using directives

using System;
using System.Collections.Generic;
using Ellavan.AuditCore.Services;

#endregion


namespace Ellavan.Common.DcLib
{

public interface IDocumentClassifier<T> where T : IDocumentQuery
{
    IAsyncResult BeginClassify(IEnumerable<T> docList, AsyncCallback cb, object state);
    void EndClassify(IAsyncResult iar);
    void Abort( IAsyncResult iar );
}

public interface IDocumentQuery
{
    DateTime TimeStamp { get; }
    void Classify( ICollection<Taxonomy> taxonomyList );
}


}
