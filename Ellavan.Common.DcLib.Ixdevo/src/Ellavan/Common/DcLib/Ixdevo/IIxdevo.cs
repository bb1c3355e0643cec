using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Ellavan.Common.SitLib.Utils;

namespace Ellavan.Common.DcLib.Ixdevo
{
    /// <summary>
    /// Uniform interface for all types of IXDEVO implementations.
    /// </summary>
    public interface IPersist
    {
        /// <summary>
        /// Implementation Identification.
        /// Value must be determined by the implementation, so that
        /// new features can be identified successfully.
        /// </summary>
        string ImplId { get; }
    }


    /// <summary>
    /// The IXDEVO Data Service is exposed via various technologies, including WCF, as well as
    /// directly accessing the underlying database. This interface describes a minimal contract,
    /// decoupled from its exposure details.
    /// </summary>
    /// <typeparam name="TDocument">Document type. Can be floating (dynamic, dictionary) or typed.
    /// Must parse into a predefined set of metadata properties, inheriting its contract from Document.</typeparam>
    /// <typeparam name="TContainerStat">Container type. Can be floating (dynamic) or typed.
    /// Must parse into a predefined set of metadata properties, inheriting its contract from ContainerStat.</typeparam>
    public interface IIxdevoService3<TDocument, TContainerStat> : IPersist
        where TContainerStat : ContainerStat
    {
        /// <summary>
        /// Taxonomy Service.
        /// </summary>
        ICollection<Taxonomy> ReadTaxonomies( ICancellationToken ict );

        /// <summary>
        /// Source Service.
        /// </summary>
        ICollection<Source> ReadSources( ICancellationToken ict );

        /// <summary>
        /// Source Service for specific type of source.
        /// </summary>
        ICollection<Source> ReadSources( int typeId, ICancellationToken ict );

        /// <summary>
        /// Source Statistics Service.
        /// </summary>
        ICollection<SourceStat> ReadSourceStats( ICancellationToken ict );

        /// <summary>
        /// Document Service.
        /// </summary>
        ICollection<ClassifiedDocument<TDocument>> ReadDocuments( DocumentFilter filter, ref string token, ICancellationToken ict );

        /// <summary>
        /// Container Pages.
        /// </summary>
        ICollection<ChildPage> ReadChildPages( int parentPageId, ref string token, ICancellationToken ict );

        /// <summary>
        /// Container Service.
        /// </summary>
        TContainerStat ReadContainerStats( int pageId, ICancellationToken ict );
    }


    /// <summary>
    /// Asynchronous form of the service in Begin/End pairs; each End takes the IAsyncResult
    /// returned by its matching Begin.
    /// </summary>
    public interface IIxdevoService2<TDocument, TContainerStat> : IPersist
        where TContainerStat : ContainerStat
    {
        IAsyncResult BeginReadTaxonomies( AsyncCallback cb, Object state );
        ICollection<Taxonomy> EndReadTaxonomies( IAsyncResult iar );

        IAsyncResult BeginReadSources( AsyncCallback cb, Object state );
        IAsyncResult BeginReadSources( int typeId, AsyncCallback cb, Object state );
        /// <summary>
        /// Both BeginReadSources overloads end here, whether or not a source type was given.
        /// </summary>
        ICollection<Source> EndReadSources( IAsyncResult iar );

        IAsyncResult BeginReadSourceStats( AsyncCallback cb, Object state );
        ICollection<SourceStat> EndReadSourceStats( IAsyncResult iar );

        /// <summary>
        /// Begin takes the token by value and End hands out the next one, since a ref parameter
        /// cannot span the gap between the two calls.
        /// </summary>
        IAsyncResult BeginReadDocuments( DocumentFilter filter, string token, AsyncCallback cb, Object state );
        /// <summary>
        /// The continuation token comes back through the out parameter together with the page; pass
        /// it to the next BeginReadDocuments to continue from where this call stopped.
        /// </summary>
        ICollection<ClassifiedDocument<TDocument>> EndReadDocuments( IAsyncResult iar, out string token );

        IAsyncResult BeginReadChildPages( int parentPageId, string token, AsyncCallback cb, Object state );
        /// <summary>
        /// Paging works as in EndReadDocuments: pass the returned token to the next
        /// BeginReadChildPages call.
        /// </summary>
        ICollection<ChildPage> EndReadChildPages( IAsyncResult iar, out string token );

        IAsyncResult BeginReadContainerStats( int pageId, AsyncCallback cb, Object state );
        TContainerStat EndReadContainerStats( IAsyncResult iar );

        /// <summary>
        /// Abort takes the IAsyncResult returned by one of the Begin calls, so a single pending
        /// read can be stopped without affecting the others.
        /// </summary>
        void Abort( IAsyncResult iar );
    }


    /// <summary>
    /// Blocking form of the service with neither cancellation nor asynchronous calls; ReadDocuments
    /// and ReadChildPages page through results with the same ref token.
    /// </summary>
    public interface IIxdevoService<TDocument, TContainerStat> : IPersist
        where TContainerStat : ContainerStat
    {
        ICollection<Taxonomy> ReadTaxonomies();
        ICollection<Source> ReadSources();
        ICollection<Source> ReadSources( int typeId );
        ICollection<SourceStat> ReadSourceStats();
        /// <summary>
        /// The token is passed in and replaced with the value for the next page, so the caller
        /// keeps the same variable across calls.
        /// </summary>
        ICollection<ClassifiedDocument<TDocument>> ReadDocuments( DocumentFilter filter, ref string token );
        ICollection<ChildPage> ReadChildPages( int parentPageId, ref string token );
        TContainerStat ReadContainerStats( int pageId );
    }


    /// <summary>
    /// Version identification for IXDEVO services.
    /// </summary>
    public interface IIxdevoVersionProvider
    {
        /// <summary>
        /// This indicates the version of the IXDEVO service.
        /// </summary>
        Version IxdevoVersion { get; }
    }
}
