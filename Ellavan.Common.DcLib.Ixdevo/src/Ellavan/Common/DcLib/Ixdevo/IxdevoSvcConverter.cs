/*
 * Adapts data-source services between three interface generations so callers can use whichever
 * generation they need. The generation-2 interface exposes Begin/End method pairs plus Abort,
 * generation 3 exposes blocking calls that take a cancellation token, and generation 1 exposes the
 * same blocking calls without one. Each static factory wraps its argument in one private adapter
 * class that forwards every member to the wrapped service. Converting 2 to 1 stacks two adapters:
 * the legacy adapter sits on top of a 2-to-3 adapter, which sits on top of the generation-2
 * service.
 */
using Ellavan.Common.DcLib.Core.Pages;
using Ellavan.Common.SitLib.AsyncUtil;
using Ellavan.Common.SitLib.Utils;
using System;
using System.Collections.Generic;

namespace Ellavan.Common.DcLib.Ixdevo
{
  /// <summary>
  /// Holds only static factories and private adapters. The generic arguments are forwarded
  /// unchanged to every interface involved.
  /// </summary>
  public class IxdevoSvcConverter<TDocument, TContainerStat>
    where TContainerStat : ContainerStat
  {
    public static IIxdevoService3<TDocument, TContainerStat> Convert2To3(
      IIxdevoService2<TDocument, TContainerStat> nds2)
    {
      return new IxdevoSvcConverter<TDocument, TContainerStat>.Service3FromService2Adapter(nds2);
    }

    /// <summary>
    /// The result forwards each call through two wrappers, so it blocks just like the 2-to-3
    /// adapter it builds on.
    /// </summary>
    public static IIxdevoService<TDocument, TContainerStat> Convert2To1(
      IIxdevoService2<TDocument, TContainerStat> nds2)
    {
      return new IxdevoSvcConverter<TDocument, TContainerStat>.LegacyServiceAdapter(nds2);
    }

    public static IIxdevoService3<TDocument, TContainerStat> Convert1To3(
      IIxdevoService<TDocument, TContainerStat> nds)
    {
      return new IxdevoSvcConverter<TDocument, TContainerStat>.Service3FromService1Adapter(nds);
    }

    /// <summary>
    /// Presents a generation-2 service through the generation-1 interface by reusing the 2-to-3
    /// adapter rather than driving Begin/End pairs itself.
    /// </summary>
    private sealed class LegacyServiceAdapter : IIxdevoService<TDocument, TContainerStat>, IPersist, ICustomInterface
    {
      protected readonly IIxdevoService3<TDocument, TContainerStat> wrappedService3;

      /// <summary>
      /// The argument is wrapped at construction, so every later call goes through the same
      /// Service3FromService2Adapter instance.
      /// </summary>
      public LegacyServiceAdapter(IIxdevoService2<TDocument, TContainerStat> service) => this.wrappedService3 = IxdevoSvcConverter<TDocument, TContainerStat>.Convert2To3(service);

      public string ImplId => this.wrappedService3.ImplId;

      /// <summary>
      /// The object handed to the interface lookup is the intermediate adapter, not the
      /// generation-2 service the caller supplied.
      /// </summary>
      public T GetInterface<T>() where T : class => IxdevoSvcInterfaceConverter.GetInterface<T>((object) this.wrappedService3);

      /// <summary>
      /// Generation 1 has no cancellation parameter, so each forwarding call here passes null as
      /// the token.
      /// </summary>
      public ICollection<Taxonomy> ReadTaxonomies() => this.wrappedService3.ReadTaxonomies(null);

      public ICollection<Source> ReadSources() => this.wrappedService3.ReadSources((ICancellationToken) null);

      public ICollection<Source> ReadSources(int sourceId) => this.wrappedService3.ReadSources(sourceId, (ICancellationToken) null);

      public ICollection<SourceStat> ReadSourceStats() => this.wrappedService3.ReadSourceStats(null);

      public ICollection<ClassifiedDocument<TDocument>> ReadDocuments(
        DocumentFilter filter,
        ref string pageCursor)
      {
        return this.wrappedService3.ReadDocuments(filter, ref pageCursor, null);
      }

      public ICollection<ChildPage> ReadChildPages(int sourceId, ref string pageCursor) => this.wrappedService3.ReadChildPages(sourceId, ref pageCursor, null);

      public TContainerStat ReadContainerStats(int sourceId) => this.wrappedService3.ReadContainerStats(sourceId, null);
    }

    /// <summary>
    /// Turns each Begin/End pair of a generation-2 service into one blocking call. Each method
    /// builds an AsyncFunc from the Begin method, the matching End method and the service's Abort,
    /// then waits on it with the caller's token.
    /// </summary>
    private sealed class Service3FromService2Adapter : IIxdevoService3<TDocument, TContainerStat>, IPersist, ICustomInterface
    {
      protected readonly IIxdevoService2<TDocument, TContainerStat> wrappedService2;

      public Service3FromService2Adapter(IIxdevoService2<TDocument, TContainerStat> service) => this.wrappedService2 = service;

      public string ImplId => this.wrappedService2.ImplId;

      public T GetInterface<T>() where T : class => IxdevoSvcInterfaceConverter.GetInterface<T>((object) this.wrappedService2);

      /// <summary>
      /// The parameterless Begin method already has the (callback, state) shape, so it binds
      /// directly as a method group.
      /// </summary>
      public ICollection<Taxonomy> ReadTaxonomies(ICancellationToken t) => IxdevoSvcConverter<TDocument, TContainerStat>.Service3FromService2Adapter.AwaitResult<ICollection<Taxonomy>>(new AsyncFunc<ICollection<Taxonomy>>(new Func<AsyncCallback, object, IAsyncResult>(this.wrappedService2.BeginReadTaxonomies), new Func<IAsyncResult, ICollection<Taxonomy>>(this.wrappedService2.EndReadTaxonomies), new Action<IAsyncResult>(this.wrappedService2.Abort)), t);

      /// <summary>
      /// Shared by every method of this adapter, so waiting and token handling live in one place
      /// inside AsyncFunc.Wait.
      /// </summary>
      protected static TResult AwaitResult<TResult>(AsyncFunc<TResult> function, ICancellationToken cancellationToken) => AsyncFunc<TResult>.Wait(function, cancellationToken);

      public ICollection<Source> ReadSources(ICancellationToken t) => IxdevoSvcConverter<TDocument, TContainerStat>.Service3FromService2Adapter.AwaitResult<ICollection<Source>>(new AsyncFunc<ICollection<Source>>(new Func<AsyncCallback, object, IAsyncResult>(this.wrappedService2.BeginReadSources), new Func<IAsyncResult, ICollection<Source>>(this.wrappedService2.EndReadSources), new Action<IAsyncResult>(this.wrappedService2.Abort)), t);

      public ICollection<Source> ReadSources(int sourceId, ICancellationToken t)
      {
        // A lambda is needed because the Begin method takes sourceId ahead of the callback and
        // state. The lambda captures sourceId so AsyncFunc sees the plain (callback, state) shape.
        return IxdevoSvcConverter<TDocument, TContainerStat>.Service3FromService2Adapter.AwaitResult<ICollection<Source>>(new AsyncFunc<ICollection<Source>>(new Func<AsyncCallback, object, IAsyncResult>((callback, state) => this.wrappedService2.BeginReadSources(sourceId, callback, state)), new Func<IAsyncResult, ICollection<Source>>(this.wrappedService2.EndReadSources), new Action<IAsyncResult>(this.wrappedService2.Abort)), t);
      }

      public ICollection<SourceStat> ReadSourceStats(ICancellationToken t) => IxdevoSvcConverter<TDocument, TContainerStat>.Service3FromService2Adapter.AwaitResult<ICollection<SourceStat>>(new AsyncFunc<ICollection<SourceStat>>(new Func<AsyncCallback, object, IAsyncResult>(this.wrappedService2.BeginReadSourceStats), new Func<IAsyncResult, ICollection<SourceStat>>(this.wrappedService2.EndReadSourceStats), new Action<IAsyncResult>(this.wrappedService2.Abort)), t);

      public ICollection<ClassifiedDocument<TDocument>> ReadDocuments(
        DocumentFilter filter,
        ref string pageCursor,
        ICancellationToken t)
      {
        // C# lambdas cannot capture a ref parameter, so the incoming cursor is copied into a local
        // that both lambdas share.
        string cursor = pageCursor;
        // The Begin lambda reads the incoming cursor, and the End lambda writes the next-page
        // cursor back into the same captured local through its out argument.
        ICollection<ClassifiedDocument<TDocument>> collection = IxdevoSvcConverter<TDocument, TContainerStat>.Service3FromService2Adapter.AwaitResult<ICollection<ClassifiedDocument<TDocument>>>(new AsyncFunc<ICollection<ClassifiedDocument<TDocument>>>(new Func<AsyncCallback, object, IAsyncResult>((callback, state) => this.wrappedService2.BeginReadDocuments(filter, cursor, callback, state)), new Func<IAsyncResult, ICollection<ClassifiedDocument<TDocument>>>(result => this.wrappedService2.EndReadDocuments(result, out cursor)), new Action<IAsyncResult>(this.wrappedService2.Abort)), t);
        // Runs only after the wait returns a result. If the wait throws, the caller's cursor keeps
        // its old value.
        pageCursor = cursor;
        return collection;
      }

      public ICollection<ChildPage> ReadChildPages(
        int sourceId,
        ref string pageCursor,
        ICancellationToken t)
      {
        string cursor = pageCursor;
        // Same cursor copy-in/copy-out pattern as ReadDocuments, with sourceId also captured for
        // the Begin call.
        ICollection<ChildPage> collection = IxdevoSvcConverter<TDocument, TContainerStat>.Service3FromService2Adapter.AwaitResult<ICollection<ChildPage>>(new AsyncFunc<ICollection<ChildPage>>(new Func<AsyncCallback, object, IAsyncResult>((callback, state) => this.wrappedService2.BeginReadChildPages(sourceId, cursor, callback, state)), new Func<IAsyncResult, ICollection<ChildPage>>(result => this.wrappedService2.EndReadChildPages(result, out cursor)), new Action<IAsyncResult>(this.wrappedService2.Abort)), t);
        pageCursor = cursor;
        return collection;
      }

      public TContainerStat ReadContainerStats(int sourceId, ICancellationToken t)
      {
        // The End method already returns TContainerStat, so it binds as a method group while Begin
        // still needs a lambda for sourceId.
        return IxdevoSvcConverter<TDocument, TContainerStat>.Service3FromService2Adapter.AwaitResult<TContainerStat>(new AsyncFunc<TContainerStat>(new Func<AsyncCallback, object, IAsyncResult>((callback, state) => this.wrappedService2.BeginReadContainerStats(sourceId, callback, state)), new Func<IAsyncResult, TContainerStat>(this.wrappedService2.EndReadContainerStats), new Action<IAsyncResult>(this.wrappedService2.Abort)), t);
      }
    }

    /// <summary>
    /// Presents a generation-1 service through the generation-3 interface. Every token argument is
    /// accepted but never used, so calls run to completion regardless of cancellation.
    /// </summary>
    private sealed class Service3FromService1Adapter : IIxdevoService3<TDocument, TContainerStat>, IPersist, ICustomInterface
    {
      protected readonly IIxdevoService<TDocument, TContainerStat> wrappedService;

      public Service3FromService1Adapter(IIxdevoService<TDocument, TContainerStat> service) => this.wrappedService = service;

      public string ImplId => this.wrappedService.ImplId;

      public T GetInterface<T>() where T : class => IxdevoSvcInterfaceConverter.GetInterface<T>((object) this.wrappedService);

      /// <summary>
      /// The token t is dropped here and in every method below, because the wrapped generation-1
      /// calls take no token.
      /// </summary>
      public ICollection<Taxonomy> ReadTaxonomies(ICancellationToken t) => this.wrappedService.ReadTaxonomies();

      public ICollection<Source> ReadSources(ICancellationToken t) => this.wrappedService.ReadSources();

      public ICollection<Source> ReadSources(int sourceId, ICancellationToken t) => this.wrappedService.ReadSources(sourceId);

      public ICollection<SourceStat> ReadSourceStats(ICancellationToken t) => this.wrappedService.ReadSourceStats();

      public ICollection<ClassifiedDocument<TDocument>> ReadDocuments(
        DocumentFilter filter,
        ref string pageCursor,
        ICancellationToken t)
      {
        // The ref is passed straight through, so the wrapped service updates the caller's cursor
        // directly with no local copy.
        return this.wrappedService.ReadDocuments(filter, ref pageCursor);
      }

      public ICollection<ChildPage> ReadChildPages(
        int sourceId,
        ref string pageCursor,
        ICancellationToken t)
      {
        return this.wrappedService.ReadChildPages(sourceId, ref pageCursor);
      }

      /// <summary>
      /// Forwards sourceId unchanged and returns the wrapped service's result as is.
      /// </summary>
      public TContainerStat ReadContainerStats(int sourceId, ICancellationToken t) => this.wrappedService.ReadContainerStats(sourceId);
    }
  }
}
