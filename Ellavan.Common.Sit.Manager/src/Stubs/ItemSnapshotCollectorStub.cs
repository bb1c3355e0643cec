/*
 * Imitates collecting item snapshots. Each Collect call stores 1024 random bytes under the current
 * UTC time in an in-memory dictionary; GetAvailableSnapshot copies that dictionary out and
 * RemoveSnapshot deletes from it. Cleaning only writes a trace line.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Collect;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Sessions.SnapshotHolder;
using Ellavan.Common.Sit.Sessions.SnapshotHolder.Stub;
using Ellavan.Common.Sit.Time;
using Ellavan.Common.Sit.Tracer;

namespace Ellavan.Common.Sit.Manager.Stubs
{
    internal class ItemSnapshotCollectorStub : IItemSnapshotCollector
    {
        private readonly ItemKey itemKey;
        private readonly Random random;
        private readonly ITracer tracer;

        /// <summary>
        /// Falls back to SystemDateTime.Instance when no clock is passed. The clock's UtcNow
        /// decides the key under which each snapshot is stored.
        /// </summary>
        private readonly IDateTime dateTime;
        private readonly Dictionary<DateTime, ISnapshotHolder> snapshotStorage;

        public ItemSnapshotCollectorStub( ItemKey itemKey, ITracer tracer, IDateTime dateTime = null ) : this( )
        {
            if( itemKey == null )
                throw new ArgumentNullException( "itemKey" );
            if( tracer == null )
                throw new ArgumentNullException( "tracer" );
            this.itemKey = itemKey;
            this.tracer = tracer;
            this.dateTime = dateTime ?? SystemDateTime.Instance;
        }

        private ItemSnapshotCollectorStub( )
        {
            // One unseeded Random serves every Collect call on this instance, so snapshot contents
            // differ between calls and between runs.
            this.random = new Random( );
            this.snapshotStorage = new Dictionary<DateTime, ISnapshotHolder>( );
        }

        public void Collect( object inputData, ICollectLog collectLog, ICancellationToken cancellationToken )
        {
            DateTime scanDateTime = this.dateTime.UtcNow;
            byte[] imitationData = new byte[1024];
            this.random.NextBytes( imitationData );
            // Add throws ArgumentException if two collections read the same UtcNow, since each
            // timestamp can key only one snapshot.
            this.snapshotStorage.Add( scanDateTime, new SnapshotHolderStub( imitationData ) );
            this.tracer.Info( $"Collected snapshot on {scanDateTime}" );
        }

        public IReadOnlyDictionary<DateTime, ISnapshotHolder> GetAvailableSnapshot( )
        {
            // Returns a copy, so a caller can enumerate the result while RemoveSnapshot changes
            // the storage.
            var snapshots = new Dictionary<DateTime, ISnapshotHolder>( this.snapshotStorage );
            return snapshots;
        }

        public void RemoveSnapshot( DateTime scanningDateTime )
        {
            // An unknown timestamp is ignored without an error or a trace line.
            if( snapshotStorage.ContainsKey( scanningDateTime ) )
            {
                this.snapshotStorage.Remove( scanningDateTime );
                this.tracer.Info( $"Removed snapshot on {scanningDateTime}" );
            }
        }

        public void Clean( CleanSnapshotCollectorConfiguration cleanSnapshotCollector )
        {
            this.tracer.Info( $"{nameof(ItemSnapshotCollectorStub)} does not clean" );
        }
    }
}
