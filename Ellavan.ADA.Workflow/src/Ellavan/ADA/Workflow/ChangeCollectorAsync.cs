/*
 * Collects changes from a provider in the background and hands back the ones ready for analysis,
 * in batches. BeginGetChanges runs the fetch on a delegate thread and keeps the provider's native
 * list in a field. EndGetChanges waits for the fetch, then repeatedly moves qualifying changes
 * from that list into a new batch, pausing after empty passes. It passes the batch to the
 * provider's changes processor before returning it. Changes that stay behind remain in the field
 * for later calls.
 */
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ChangeProcessors;
using Ellavan.ADA.Common.EventAnalysis;
using Ellavan.ADA.Common.Settings;
using Ellavan.Common.Services.Threading;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Ellavan.ADA.Workflow
{
    public class ChangeCollectorAsync<T> : IChangeCollectorAsync<IList<IChange>> where T : IList<IChange>
    {
        private readonly IGenericChangesProvider<T> provider;
        private readonly IProviderEventProcessor eventProcessor;
        private readonly ICancellationToken token;
        private readonly CommonCollectorSettings collectorSettings;
        private readonly IGenericChangesProcessor<T> changesProcessor;
        private T changes;
        private bool collectedDataLeft = true;

        public ChangeCollectorAsync( IGenericChangesProvider<T> provider, IProviderEventProcessor eventProcessor, CommonCollectorSettings collectorSettings, ICancellationToken token )
        {
            this.provider = provider;
            this.eventProcessor = eventProcessor;
            this.token = token;
            this.collectorSettings = collectorSettings;
            this.changesProcessor = provider.GetChangesProcessor();
        }

        public IAsyncResult BeginGetChanges( AsyncCallback callback )
        {
            return new Action( this.GetChanges ).BeginInvoke( callback, null );
        }

        public bool DataLeft()
        {
            return collectedDataLeft;
        }

        private void GetChanges()
        {
            Trace.TraceInformation( "Start collecting changes!" );
            Trace.TraceInformation( "Getting Changes ..." );

            // Fetched only while the field is null, so later rounds reuse the same list, including
            // whatever earlier rounds left in it.
            if ( changes == null )
            {
                changes = this.provider.GetNativeChanges();
            }
        }

        public IList<IChange> EndGetChanges( IAsyncResult asyncResult )
        {
            if ( !asyncResult.AsyncWaitHandle.WaitOne() )
                throw new TimeoutException();

            // T needs a public parameterless constructor, or this throws before any change is
            // examined.
            var analyzedChanges = (T)Activator.CreateInstance( typeof( T ) );
            // Read once. A cancellation that arrives during the loop ends the loop but still
            // returns the analyzed batch, which may be empty, and leaves DataLeft true.
            var isCanceled = token.IsCancellationRequested;
            do
            {
                if ( this.eventProcessor != null )
                {
                    Trace.TraceInformation( "Retrieved eventHandler and AalHandler for given changes." );
                    // Each handler comes from the provider only if the provider implements the
                    // matching interface; otherwise null is passed.
                    var eventEntryHandler = (this.provider as IGenericEventHandlerProvider<T>)?.GetEventHandler( changes );
                    var AalEntryHandler = (this.provider as IGenericAalHandlerProvider<T>)?.GetAuditLoggingEventHandler( changes );
                    eventProcessor.AddInformation( eventEntryHandler, AalEntryHandler );
                }
                if ( !isCanceled )
                {
                    // Walking from the end keeps the unvisited indexes valid after each removal,
                    // and it fills the batch in reverse order. With [a, b, c] all qualifying, the
                    // batch is [c, b, a] and the stored list ends empty.
                    for ( var i = changes.Count - 1; i >= 0; i-- )
                    {
                        // A change with no constructed subjects, or with any system subject, stays
                        // in the stored list.
                        if ( !changes[i].ConstructedSubjects.Any() )
                            continue;

                        if ( changes[i].ConstructedSubjects.Any( x => x.IsSystem() ) )
                            continue;

                        analyzedChanges.Add( changes[i] );
                        changes.Remove( changes[i] );
                    }

                    if ( analyzedChanges.Count == 0 )
                        Thread.Sleep( this.collectorSettings.AnalyzeDelayMs );
                }
            }
            while ( !this.token.IsCancellationRequested && analyzedChanges.Count == 0 );
            collectedDataLeft = !isCanceled;
            Trace.TraceInformation("Collected changes left: {0}", collectedDataLeft);
            Trace.TraceInformation("Number of changes: {0}", changes.Count);
            Trace.TraceInformation("Number of analyzed changes: {0}", analyzedChanges.Count);

            // When cancellation was already seen at the start, nothing was moved. The whole stored
            // list, including filtered-out changes, is then processed and returned, and DataLeft
            // becomes false.
            if ( isCanceled )
            {
                changesProcessor.ProcessChanges( changes );
                return changes;
            }
            changesProcessor.ProcessChanges( analyzedChanges );
            return analyzedChanges;
        }
    }
}
