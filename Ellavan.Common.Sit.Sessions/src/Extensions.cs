/*
 * Extension methods that turn a provider of collector sessions into lazy providers for one
 * container's sessions, and that copy snapshot data into holders and historical sessions. Each
 * adapter checks its arguments at once but looks up the container only when Get is called,
 * searching the collector's Items by key and creating the entry when none matches. The copy
 * methods return early for a target already marked done. Otherwise they copy raw bytes or each
 * snapshot across and mark the target only afterwards, so a copy that throws leaves the target
 * unmarked and a later call copies it again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Ellavan.Common.Sit;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Sessions.CollectorSessions;
using Ellavan.Common.Sit.Sessions.CollectorSessions.Extended;
using Ellavan.Common.Sit.Sessions.ContainerSessions;
using Ellavan.Common.Sit.Sessions.ContainerSessions.Extended;
using Ellavan.Common.Sit.Sessions.Session.Historical;
using Ellavan.Common.Sit.Sessions.Session.Zero;
using Ellavan.Common.Sit.Sessions.SnapshotHolder;

namespace Ellavan.Common.Sit.Sessions
{
    public static class Extensions
    {
        /// <summary>
        /// Lost from the decompiled tree; read by the item snapshot collector host (056): the
        /// extension of the file a collector leaves beside its temporary folder.
        /// </summary>
        public const string SnapshotFileExtension = ".snapshot";

        /// <summary>
        /// Each Get on the returned provider calls collectorSessionsProvider.Get() once for the
        /// search and, on a miss, again for Create. Nothing is cached, so a later Get sees
        /// containers added in between. On no match, FirstOrDefault yields a default pair whose
        /// Value is null, and that null sends the call to Create for containerKey.
        /// </summary>
        public static IProvider<IContainerSessions> AdaptContainerSession( this IProvider<ICollectorSessions> collectorSessionsProvider
                                                                         , ContainerKey                       containerKey
                                                                         )
        {
            if( collectorSessionsProvider == null )
            {
                throw new ArgumentNullException( nameof( collectorSessionsProvider ) );
            }

            if( containerKey == null )
            {
                throw new ArgumentNullException( nameof( containerKey ) );
            }

            return new ProviderFunction<IContainerSessions>( () => ( collectorSessionsProvider.Get().Items.FirstOrDefault( kvp => kvp.Key.Equals( containerKey ) ).Value ) ?? collectorSessionsProvider.Get().Create( containerKey ) );
        }

        /// <summary>
        /// Same lookup-or-create as the overload above, against the extended collector type, so
        /// callers get the extended container session back.
        /// </summary>
        public static IProvider<IContainerSessionsExtended> AdaptContainerSession( this IProvider<ICollectorSessionsExtended> collectorSessionsProvider
                                                                                 , ContainerKey                               containerKey
                                                                                 )
        {
            if( collectorSessionsProvider == null )
            {
                throw new ArgumentNullException( nameof( collectorSessionsProvider ) );
            }

            if( containerKey == null )
            {
                throw new ArgumentNullException( nameof( containerKey ) );
            }

            return new ProviderFunction<IContainerSessionsExtended>( () => ( collectorSessionsProvider.Get().Items.FirstOrDefault( kvp => kvp.Key.Equals( containerKey ) ).Value ) ?? collectorSessionsProvider.Get().Create( containerKey ) );
        }

        /// <summary>
        /// Takes the ZeroSession of the matching container. On a miss, the container is created and
        /// its ZeroSession is used. The ?? also falls through to Create when a container is found
        /// but its ZeroSession is null.
        /// </summary>
        public static IProvider<IZeroSession> AdaptZeroSession( this IProvider<ICollectorSessionsExtended> collectorSessionsExtendedProvider
                                                              , ContainerKey                               containerKey
                                                              )
        {
            if( collectorSessionsExtendedProvider == null )
            {
                throw new ArgumentNullException( nameof( collectorSessionsExtendedProvider ) );
            }

            if( containerKey == null )
            {
                throw new ArgumentNullException( nameof( containerKey ) );
            }

            return new ProviderFunction<IZeroSession>( () => collectorSessionsExtendedProvider.Get().Items.FirstOrDefault( kvp => kvp.Key.Equals( containerKey ) ).Value?.ZeroSession ?? collectorSessionsExtendedProvider.Get().Create( containerKey ).ZeroSession );
        }

        /// <summary>
        /// Same as AdaptZeroSession but selects DatabaseSession, which is typed as IZeroSession
        /// here.
        /// </summary>
        public static IProvider<IZeroSession> AdaptDatabaseSession( this IProvider<ICollectorSessionsExtended> collectorSessionsExtendedProvider
                                                                  , ContainerKey                               containerKey
                                                                  )
        {
            if( collectorSessionsExtendedProvider == null )
            {
                throw new ArgumentNullException( nameof( collectorSessionsExtendedProvider ) );
            }

            if( containerKey == null )
            {
                throw new ArgumentNullException( nameof( containerKey ) );
            }

            return new ProviderFunction<IZeroSession>( () => collectorSessionsExtendedProvider.Get().Items.FirstOrDefault( kvp => kvp.Key.Equals( containerKey ) ).Value?.DatabaseSession ?? collectorSessionsExtendedProvider.Get().Create( containerKey ).DatabaseSession );
        }

        public static void CopyTo( this ISnapshotHolder source
                                 , ISnapshotHolder      target
                                 , ICancellationToken   cancellationToken
                                 )
        {
            if( source == null )
            {
                throw new ArgumentNullException( nameof( source ) );
            }

            if( target == null )
            {
                throw new ArgumentNullException( nameof( target ) );
            }

            // A target already marked fully written is never opened for writing again, so repeat
            // calls do nothing.
            if( target.IsFullyWritten() )
            {
                return;
            }

            // Both streams are disposed at the end of the using block, before the target is
            // marked.
            using( Stream inputStream = source.CreateRawReader()
                 , outputStream       = target.CreateRawWriter()
                 )
            {
                // Copies in 4096-byte chunks through an overload that also takes the cancellation
                // token. If it throws, MarkAsFullyWritten is skipped and the target stays
                // unmarked.
                inputStream.CopyTo( outputStream, cancellationToken, 4096 );
            }

            target.MarkAsFullyWritten();
        }

        public static void CopyTo( this IHistoricalSession  source
                                 , IHistoricalSession       target
                                 , ICancellationToken cancellationToken )
        {
            if( source == null )
            {
                throw new ArgumentNullException( nameof( source ) );
            }

            if( target == null )
            {
                throw new ArgumentNullException( nameof( target ) );
            }

            // A complete target returns at once. An incomplete one has Create called again for
            // every source key.
            if( target.IsComplete() )
            {
                return;
            }

            // The cancellation token is applied to walking the snapshot list as well as to each
            // byte copy inside the loop.
            foreach( KeyValuePair< HistoricalSessionSnapshotKey, ISnapshotHolder > item in source.Items.ToCancellableEnumerable( cancellationToken ) )
            {
                ISnapshotHolder inputItem  = item.Value;
                // Each target holder is created under the same HistoricalSessionSnapshotKey as its
                // source entry. The holder overload of CopyTo then skips it if it is already fully
                // written.
                ISnapshotHolder outputItem = target.Create( item.Key );

                inputItem.CopyTo( outputItem, cancellationToken );
            }

            // Reached only when every snapshot has been copied without an exception.
            target.MarkAsComplete();
        }
    }
}
