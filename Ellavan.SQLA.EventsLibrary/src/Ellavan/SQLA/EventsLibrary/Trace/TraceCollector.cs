/*
 * Collects SQL trace events from many servers in parallel and turns them into change
 * notifications. Callers register traces first with RegisterTrace, which builds one reader per
 * server and a list of processors per trace. ReadTraces then runs the readers on pooled threads
 * while a separate consumer thread drains the events they produce. The readers and the consumer
 * share the event queue, guarded by objectLock, and a volatile flag that tells the consumer
 * reading is over. Processed activity is raised through CompleteEvent, and the last position or
 * error of each trace is raised once through CompleteCollect if reading ends without cancellation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using Ellavan.Common.AuditCore.AuditArchive.Interfaces;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.EventsLibrary.Event.Processors;
using Ellavan.SQLA.EventsLibrary.TraceConfig;
using Ellavan.SQLA.Helper.CS.ChangeProcessing.Common;
using Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.ServerSessions.Version2;
using Ellavan.SQLA.Library.TxtConfig;


namespace Ellavan.SQLA.EventsLibrary.Trace
{
    using Trace = System.Diagnostics.Trace;
    using CancellationToken = Ellavan.SQLA.Common.CancellationToken;

    public class TraceCollector : ITraceCollector, IEventCollector
    {
        /// <summary>
        /// Caps how many server readers may be in flight at once inside ReadTraces.
        /// </summary>
        private const int MAX_PARRALEL_READERS = 10;

        /// <summary>
        /// Set by ReadTraces while dispatching readers; the consumer stops only once this is false
        /// and the queue is empty, and volatile makes the change visible across threads.
        /// </summary>
        private volatile bool _traceReaderIsStart;
        private readonly EventWriter eventWriter;
        private readonly TaskInfo taskInfo;
        private readonly PathsToTraceLogs traceLogsPaths;
        private readonly CancellationToken cancellationToken;
        private readonly ITraceConfigRw traceConfigRw;
        /// <summary>
        /// One reader per server, created on first registration and reused for every later trace on
        /// that server.
        /// </summary>
        private readonly Dictionary<IServer, IEventSink> readers = new Dictionary<IServer, IEventSink>();
        /// <summary>
        /// Enabled processors per trace. The consumer removes a trace's entry after its reader
        /// reports an error, so later events of that trace reach no processor.
        /// </summary>
        private readonly Dictionary<TraceId, List<IEventProcessor>> traces = new Dictionary<TraceId, List<IEventProcessor>>();
        /// <summary>
        /// Holds one result per trace, the latest position or error, and is reported through
        /// CompleteCollect at the end.
        /// </summary>
        private readonly List<TraceCollectResult> traceCollectResults = new List<TraceCollectResult>();
        /// <summary>
        /// Events handed from reader threads to the consumer thread; every access takes objectLock.
        /// </summary>
        private readonly Queue<QueuedEvent> sqlEventsPool = new Queue<QueuedEvent>();
        private readonly object objectLock = new object();

        public TraceCollector(EventWriter eventWriter, TaskInfo taskInfo,ITraceConfigRw traceConfigRw, CancellationToken cancellationToken)
        {
            this.eventWriter = eventWriter;
            this.taskInfo = taskInfo;
            this.traceConfigRw = traceConfigRw;
            this.cancellationToken = cancellationToken;
            this.traceLogsPaths = new PathsToTraceLogs();
        }

        /// <summary>
        /// Must be called for all traces before ReadTraces, because ReadTraces snapshots the set of
        /// servers when it starts.
        /// </summary>
        public void RegisterTrace(IServer server, IEventProcessor eventProcessor, ConnectionFactory connectionFactory)
        {

            var traceId = new TraceId(server,eventProcessor.InitInfo.TraceName);

            try
            {
                // The server is registered with the trace config only when its reader is first
                // created, so a second trace on the same server does not register it again.
                if (!readers.ContainsKey(server))
                {
                    readers.Add(server, new ServerTraceCollector(server, taskInfo.EventsTraceSettings, traceLogsPaths.GetPathByServer(server.Name),eventWriter, connectionFactory, traceConfigRw, cancellationToken));
                    traceConfigRw.RegisterServer(server);
                }

                // Passes the position stored for this trace so that reading resumes where the last
                // run stopped; disabled processors are still appended to the reader.
                readers[server]
                    .Append(eventProcessor.InitInfo,
                        GetTracePosition(traceId),
                        eventProcessor.Enabled);
                
                

                if (eventProcessor.Enabled)
                {
                    // A processor is skipped if the trace already has one of the same EventType,
                    // so each trace holds at most one processor per event type.
                    if (!traces.ContainsKey(traceId))
                    {
                        traces[traceId] = new List<IEventProcessor> { eventProcessor };
                    }
                    else if (traces[traceId].All(x => x.EventType != eventProcessor.EventType))
                    {
                        traces[traceId].Add(eventProcessor);
                    }
                }

                Trace.TraceInformation(string.Format(Resources.TraceRegistred,traceId));
            }
            catch (Exception ex)
            {
                eventWriter.WriteTargetErrorEvent(server, ex.Message);
                Trace.TraceError(string.Format(Resources.ErrorSetupTrace, traceId, ex));
                // Recording the failure here lets CompleteCollect report the trace even though it
                // never reaches the consumer.
                traceCollectResults.Add(new TraceCollectResult(traceId,server){Error = ex});
            }
        }
        public void ReadTraces()
        {
            var readTasks = new HashSet<IAsyncResult>();
            // Servers still waiting for a reader slot, drained as slots free up.
            var currentReaders = new Queue<IServer>(readers.Keys);
            _traceReaderIsStart = true;
            Trace.TraceInformation(Resources.StartTracesRead);
            try
            {
                // The consumer starts before any reader, so events are drained while the readers
                // are still producing them.
                var consumer = new Thread(Consumer);
                consumer.Start();
                // Polls until every server has been dispatched and every dispatched read has
                // finished.
                while (currentReaders.Any() || readTasks.Any())
                {
                    // The bound is recomputed on each pass, so running tasks plus newly started
                    // ones never exceed MAX_PARRALEL_READERS, and it never dequeues from an empty
                    // queue.
                    for (var i = 0; i < Math.Min(MAX_PARRALEL_READERS - readTasks.Count, currentReaders.Count); i++)
                    {
                        var server = currentReaders.Dequeue();

                        Trace.TraceInformation(string.Format(Resources.RequestTraceRead,server));
                        
                        // BeginInvoke runs ForEachEvent on a pool thread, and each reader calls
                        // ProducerSqlEvents for every event it yields.
                        Action<Action<SqlEvent, TraceCollectResult>> act = readers[server].ForEachEvent;
                        readTasks.Add(act.BeginInvoke(ProducerSqlEvents, null, null));
                    }

                    // Waits one second per round before dropping completed tasks, which frees
                    // their slots for the next round.
                    Thread.Sleep(1000);
                    readTasks.RemoveWhere(x => x.IsCompleted);
                    

                }
            }
            catch (Exception ex)
            {
                eventWriter.WriteErrorEvent(Resources.ErrorTraceCollect, ex);
                Trace.TraceError(string.Format(Resources.ErrorTraceRead, ex));
            }
            finally
            {
                Trace.TraceInformation(Resources.StopTracesRead);
                // Runs even after a failure, so the consumer can finish draining and exit instead
                // of waiting forever.
                _traceReaderIsStart = false;
            }
        }
        private TracePosition GetTracePosition(TraceId x) { return traceConfigRw.ReadPosition(x); }

        private void ProducerSqlEvents(SqlEvent sqlEvent,TraceCollectResult traceCollectResult)
        {
            lock (objectLock)
            {
                sqlEventsPool.Enqueue(new QueuedEvent(sqlEvent,traceCollectResult));
            }
        }
        
        private void Consumer()
        {
            try
            {
                ConsumeEvents();
            }
            catch (OperationCanceledException)
            {
                Trace.TraceInformation(Resources.TaskCanceled);
            }
            catch (Exception exc)
            {
                Trace.TraceInformation(string.Format(Resources.UnexceptedExceptionTracesReader, exc));
            }
        }
        /// <summary>
        /// Each round waits up to one second; WaitOne returns true once cancellation is signalled,
        /// which ends the loop without the final CompleteCollect.
        /// </summary>
        private void ConsumeEvents()
        {
            Trace.TraceInformation(Resources.StartTraceConsumer);
            while (!cancellationToken.WaitHandle.WaitOne(1000))
            {
                lock (objectLock)
                {
                    // Checked before draining, so events queued after the flag drops are still
                    // drained on this round, and the loop exits on the next one.
                    if (!_traceReaderIsStart && !sqlEventsPool.Any())
                        break;
                    while (sqlEventsPool.Any())
                    {
                        var current = sqlEventsPool.Dequeue();
                        var sqlEvent = current.GetSqlEvent();
                        var traceCollectResult = current.GetCollectResult();
                        // An error event disables its trace, records the error in the trace's
                        // result, and skips the position update.
                        if (traceCollectResult.HasError)
                        {
                            traces.Remove(traceCollectResult.TraceId);
                            Trace.TraceInformation(string.Format(Resources.TraceIsNotValid,
                                traceCollectResult.TraceId,traceCollectResult.Error));
                            
                            var result = traceCollectResults.FirstOrDefault(x => x.TraceId.Equals(traceCollectResult.TraceId));
                            if (result == null)
                                traceCollectResults.Add(traceCollectResult);
                            else
                                result.Error = traceCollectResult.Error;
                            
                            continue;
                        }
                        if (traces.ContainsKey(traceCollectResult.TraceId))
                        {
                            foreach (var eventProcessor in traces[traceCollectResult.TraceId])
                            {
                                try
                                {
                                    // ProcessEvent returns true only when it has produced activity
                                    // to send; an exception from one processor is logged and the
                                    // remaining processors still run.
                                    if (eventProcessor.ProcessEvent(sqlEvent, traceCollectResult.TracePosition, out var res))
                                        SendChanges(res, traceCollectResult.TraceId);
                                }
                                catch (Exception ex)
                                {
                                    Trace.TraceError(string.Format(Resources.ErrorProcessingEvent, eventProcessor.EventType,
                                        traceCollectResult.TraceId, ex));
                                }
                            }

                            
                        }
                        // Keeps only the newest position for the trace, for example position 40
                        // replacing 25 when a later event arrives.
                        var result2 = traceCollectResults.FirstOrDefault(x => x.TraceId.Equals(traceCollectResult.TraceId));
                        if (result2 == null)
                            traceCollectResults.Add(traceCollectResult);
                        else
                            result2.TracePosition = traceCollectResult.TracePosition;
                    }
                }
            }

            // After reading ends, flushes events that processors kept buffered. A cancellation
            // check runs before each processor, and the exception it throws is caught in Consumer.
            foreach (var pair in traces)
            {
                foreach (var processor in pair.Value)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (processor.GetBufferedEvents(out var events))
                        SendChanges(events, pair.Key);
                }
            }
            Trace.TraceInformation(Resources.StopTraceConsumer);
            if (!cancellationToken.IsCancellationRequested)
                CompleteCollect?.Invoke(this,
                    new CompleteCollectEventArgs { NotifierId = Constants.EventChanger, CollectResults = traceCollectResults.Select(TraceCollectResultToNotifierResult) });
            
        }
        
        public event EventHandler<ProcessEventArgs> CompleteEvent;
        public event EventHandler<CompleteCollectEventArgs> CompleteCollect;

        /// <summary>
        /// Raises CompleteEvent once per activity record, and every record in the batch carries the
        /// same position.
        /// </summary>
        private void SendChanges(ActivityInfo activityInfo,TraceId traceId)
        {

            foreach (var audit in activityInfo.ActivityRecords)
            {
                var item = audit;
                CompleteEvent?.Invoke(this,
                    new ProcessEventArgs
                    {
                        Change = item,
                        HotifierId = Constants.EventChanger,
                        SourceInfo = traceId,
                        PositionInfo = activityInfo.Position
                    });
            }
            
        }
        private SourceCollectResult TraceCollectResultToNotifierResult(TraceCollectResult x)
        {
            return new SourceCollectResult{
                Server = x.Server,
                SourceInfo = x.TraceId,
                PositionInfo = x.TracePosition,
                Warning = x.Warning,
                Error = x.Error,
            };
        }

        /// <summary>
        /// Pairs an event with the result its reader attached, so the consumer can route it by
        /// TraceId and track its position.
        /// </summary>
        private sealed class QueuedEvent
        {
            private readonly SqlEvent sqlEvent;
            private readonly TraceCollectResult traceCollectResult;

            public QueuedEvent(SqlEvent sqlEvent, TraceCollectResult traceCollectResult)
            {
                this.sqlEvent = sqlEvent;
                this.traceCollectResult = traceCollectResult;
            }

            public SqlEvent GetSqlEvent()
            {
                return sqlEvent;
            }

            public TraceCollectResult GetCollectResult()
            {
                return traceCollectResult;
            }
        }

    }
}
