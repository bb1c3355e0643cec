/*
 * Routes incoming request trees to command handlers and keeps unfinished commands alive across
 * requests as sessions keyed by Guid. A request without a session node starts a new CommandSession
 * on the shared thread pool. A request with a session node resumes that session, or cancels it
 * when the command is Cancel. The session's Response builds each reply: data when a result arrives
 * within the command timeout, status when it does not, and error on exception. A five-minute timer
 * removes sessions idle longer than SessionExpirationTime, and every access to the session
 * dictionary is made under a lock on it.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Services.Threading;
using System.Diagnostics;
using System.Timers;
using Ellavan.AuditCore;

namespace Ellavan.Common.Messaging
{
    public class TransportMessageDispatcher : MessageDispatcher 
    {
        #region Fields

        /// <summary>
        /// Command handler creator instance
        /// </summary>
        private readonly CommandHandlerCreator _creator;

        /// <summary>
        /// Dispatcher options
        /// </summary>
        private readonly DispatchOptions _options;

        /// <summary>
        /// List of active sessions
        /// </summary>
        private readonly Dictionary<Session, CommandSession> _sessions = new Dictionary<Session, CommandSession>();

        /// <summary>
        /// Command handlers execuion pool
        /// </summary>
        private readonly IThreadPool _pool;
        /// <summary>
        /// A timer to delete expired sessions
        /// </summary>
        private readonly Timer _timer = new Timer( 300000 ); // 5 minutes

        /// <summary>
        /// Stores abstract response handler
        /// </summary>
        private readonly Response _responseHandler = DefaultResponse.Create();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Creates a new instance of the TransportMessageDispatcher
        /// </summary>
        /// <param name="creator"></param>
        /// <param name="options"></param>
        public TransportMessageDispatcher( CommandHandlerCreator creator, DispatchOptions options )
        {
            _creator = creator;
            _options = options;

            Trace.TraceInformation( Resources.Common.Messaging.TransportMessageDispatcher.DispatcheMaximumValuesTraceMessage );
            Trace.TraceInformation(
                string.Format( Resources.Common.Messaging.TransportMessageDispatcher.MaxConcurencyTraceMessage, options.MaxConcurrentOperations ) );
            // The expiration time is logged in whole seconds; the cast truncates, so 90.5 seconds
            // logs as 90.
            Trace.TraceInformation(
                string.Format( Resources.Common.Messaging.TransportMessageDispatcher.SessionExpirationTimeTraceMessage, (int)options.SessionExpirationTime.TotalSeconds ) );
            // The pool's concurrency comes from MaxConcurrentOperations, which defaults to the
            // processor count.
            _pool = SmartThreadPool.CreateThreadPool( _options.MaxConcurrentOperations, System.Threading.ApartmentState.MTA );
            // The handler is attached right after the timer is enabled; the first Elapsed event
            // comes only after the five-minute interval.
            _timer.Enabled = true;
            _timer.Elapsed += DeleteExpiredSessions;
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Dispatch a message to appropriate message handler 
        /// </summary>
        public override IACNode DispatchRequest( IACNode request )
        {
            Trace.TraceInformation( Resources.Common.Messaging.TransportMessageDispatcher.ProcessingMessageTraceMessage );
            // Stays null for a new request. A found entry can also hold null, and the request is
            // then handled as new work under a fresh Guid.
            CommandSession wrapper = null;
            // locate existing session
            if( request.ChildrenDict.TryGetValue( Resources.Common.Messaging.TransportMessageDispatcher.SessionNodeName, out var sessionNode ) )
            {
                // Read with the same attribute name that Response writes into the session node of
                // every reply.
                var id = sessionNode.GetAttributeGuid( Resources.Common.Messaging.Gzip.SessionGuidNode );
                Trace.TraceInformation( Resources.Common.Messaging.TransportMessageDispatcher.Locatingsession, id );
                lock( _sessions )
                {
                    var found = false;
                    foreach( var s in _sessions )
                    {
                        if( s.Key.Id == id )
                        {
                            // Updating Accessed under the lock resets the idle clock that
                            // DeleteExpiredSessions compares against.
                            s.Key.Accessed = DateTime.UtcNow;
                            wrapper = s.Value;
                            found = true;
                            break;
                        }
                    }

                    // An unknown Guid, such as one already removed after its final result or by
                    // the expiry sweep, raises TimeoutException instead of starting a new session.
                    if( !found )
                        throw new TimeoutException( string.Format( LocalizedResources.GetLocalizedString(), id ) );
                }
            }
            var command = CommandFactory.CreateCommand( request );

            Trace.TraceInformation( Resources.Common.Messaging.TransportMessageDispatcher.CreatingHandler, command.Name );

            // Cancel applies only to an existing session. A Cancel request without a session node
            // falls through and runs as an ordinary command with a new handler.
            if( command.Name.Equals( Resources.Common.Messaging.TransportMessageDispatcher.Cancel, StringComparison.OrdinalIgnoreCase ) && wrapper != null )
            {
                try
                {
                    wrapper.Cancel();
                    // The reply carries code 3 and the session Guid and has no body.
                    var closeResponse = wrapper.GetResponse().BuildCloseResponse( wrapper.GetSession().Id );
                    wrapper.Dispose();
                    return closeResponse;
                }
                finally
                {
                    // The finally removes the entry even when cancelling, building the reply or
                    // disposing throws; that exception then propagates to the caller.
                    lock( _sessions )
                    {
                        _sessions.Remove( wrapper.GetSession() );
                    }
                }
            }

            // For new work, the creator supplies a fresh handler and response formatter, and the
            // session gets a new Guid and a UTC creation time.
            if( wrapper == null )
            {
                // execution request
                var commandHandler = _creator.CreateCommandHandler( command );
                var responseHandler = _creator.CreateResponseHandler( command );

                wrapper = new CommandSession( new Session( Guid.NewGuid(), DateTime.UtcNow ), commandHandler, responseHandler, _pool );

                lock( _sessions )
                {
                    // Session equality and hashing use Id. Removing first keeps Dictionary.Add
                    // from throwing if an equal key is already present.
                    _sessions.Remove( wrapper.GetSession() );
                    _sessions.Add( wrapper.GetSession(), wrapper );
                }
            }

            // A session that is not Idle is not started again; the call goes straight to waiting
            // for its next result.
            if( wrapper.GetState() == RunState.Idle )
            {
                Trace.TraceInformation( Resources.Common.Messaging.TransportMessageDispatcher.SchedulingCommand );
                wrapper.Start( command );
            }

            return GetResponseYield( wrapper, command );
        }

        #endregion Public methods
        #region Private methods

        /// <summary>
        /// Waits for the session's next result and turns it into a reply, then decides what happens
        /// to the session. A final result disposes and drops it, and a partial result replaces it
        /// with a child that continues the work. If the wait times out, a status reply is returned
        /// and the session keeps running.
        /// </summary>
        private IACNode GetResponseYield( CommandSession wrapper, Command command )
        {
            try
            {
                DataResponse iterator;
                // The wait is bounded by the command's own CommandTimeout; if it passes with no
                // result, the status reply below is returned.
                if( wrapper.TryGetResult( command.CommandTimeout, out iterator ) )
                {
                    try
                    {
                        // BuildResponse runs before the finally block, which then updates the
                        // session entry while holding the lock.
                        return wrapper.GetResponse().BuildResponse( wrapper.GetSession().Id, iterator );
                    }
                    finally
                    {
                        lock( _sessions )
                        {
                            // Last result: the session is disposed and removed, so a later request
                            // with its Guid gets TimeoutException.
                            if( !iterator.MoreData )
                            {
                                wrapper.Dispose();
                                _sessions.Remove( wrapper.GetSession() );
                            }
                            else if( wrapper.IsAlive() )
                            {
                                // More data and still alive: a child takes the entry under the
                                // same key, so the next request with this Guid resumes from it.
                                _sessions[ wrapper.GetSession() ] = wrapper.CreateChild();
                            }
                            else
                            {
                                // More data, but the session is no longer alive: the entry keeps a
                                // null value. The next request with this Guid finds it and starts
                                // new work under a new Guid, and the expiry sweep eventually
                                // removes it.
                                _sessions[ wrapper.GetSession() ] = null;
                            }
                        }
                    }
                }

                // No result within the timeout: code 2 reports this session Guid while the command
                // keeps running.
                return wrapper.GetResponse().BuildStatusResponse( wrapper.GetSession().Id );
            }
            catch (AggregateException exception)
            {
                // The reply takes its code and message from the first inner exception. Neither
                // catch removes the session, so it stays until the expiry sweep finds it idle.
                Trace.TraceError(Resources.Common.Messaging.TransportMessageDispatcher.UnhandledErrorWhileExecutingCommand, command.Name, exception);
                return wrapper.GetResponse().BuildErrorResponse(wrapper.GetSession().Id, exception.InnerException.HResult, exception.InnerException.Message);

            }
            catch (Exception exception)
            {
                Trace.TraceError(Resources.Common.Messaging.TransportMessageDispatcher.UnhandledErrorWhileExecutingCommand, command.Name, exception);
                // An OperationException's error code reaches the client here through HResult.
                return wrapper.GetResponse().BuildErrorResponse(wrapper.GetSession().Id, exception.HResult, exception.Message);

            }
        }

        /// <summary>
        /// Performs attempt to close expired sessions
        /// </summary>
        private void DeleteExpiredSessions( object sender, ElapsedEventArgs e )
        {
            // Sessions to drop are collected during the scan and removed afterwards in one locked
            // pass.
            var killer = new List<Session>();
            // Stopping the timer keeps a second Elapsed event from starting an overlapping sweep;
            // the timer restarts at the end.
            _timer.Stop();

            try
            {
                var now = DateTime.UtcNow;
                // The cutoff is now minus SessionExpirationTime; with the one-day default, a sweep
                // drops sessions untouched for more than 24 hours.
                var expiredTime = now.AddMilliseconds( _options.SessionExpirationTime.TotalMilliseconds * -1 );

                List<KeyValuePair<Session, CommandSession>> snapshot;
                lock( _sessions )
                {
                    // The scan works on a copy, so cancel and dispose run outside the lock that
                    // DispatchRequest also takes.
                    snapshot = new List<KeyValuePair<Session, CommandSession>>( _sessions );
                }

                foreach( var session in snapshot )
                {
                    // Both sides are UTC: Accessed is set at creation and on each resume with
                    // DateTime.UtcNow.
                    if( session.Key.Accessed < expiredTime )
                    {
                        // A null value marks a session that ended without a live continuation, so
                        // it is only removed.
                        if( session.Value != null )
                        {
                            try
                            {
                                // Only an executing command is cancelled. Cancel and dispose
                                // failures are logged separately, so one failing does not skip the
                                // other or stop the sweep.
                                if( session.Value.GetState() == RunState.Executing )
                                    session.Value.Cancel();
                            }
                            catch( Exception exception )
                            {
                                Trace.TraceWarning( Resources.Common.Messaging.TransportMessageDispatcher.UnableToCancelCommandWarningMessage, session.Key, exception );
                            }

                            try
                            {
                                session.Value.Dispose();
                            }
                            catch( Exception exception )
                            {
                                Trace.TraceWarning( Resources.Common.Messaging.TransportMessageDispatcher.UnableToDisposeWrapperWarningmessage, session.Key, exception );
                            }
                        }
                        Trace.TraceInformation( Resources.Common.Messaging.TransportMessageDispatcher.ClosingSessionTraceMessage, session.Key.Id, session.Key.Accessed );
                        killer.Add( session.Key );
                    }
                    else if( session.Value != null && session.Value.GetState() == RunState.Disposed )
                    {
                        try
                        {
                            session.Value.Dispose();
                        }
                        catch( Exception exception )
                        {
                            Trace.TraceWarning( Resources.Common.Messaging.TransportMessageDispatcher.UnableToCloseSessionWarningMessage, session.Key, exception );
                        }
                        killer.Add( session.Key );
                    }
                }
                // Checked before removal, so a forced collection runs only when at least one
                // session was dropped.
                var shouldCollect = ListUtil.HasElements( killer );

                lock( _sessions )
                {
                    killer.ForEach( val => _sessions.Remove( val ) );
                }

                if( shouldCollect )
                    GC.Collect();
            }
            catch( Exception ex )
            {
                Trace.TraceWarning( Resources.Common.Messaging.TransportMessageDispatcher.UnableToDeleteExpiredSessionsWarningMessage, ex );
            }

            // Sits after the catch, so the timer restarts even after a logged failure.
            _timer.Start();
        }

        #endregion Private methods


    }
}
