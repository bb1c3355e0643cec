/*
 * Builds commands from an attribute node and runs them through a command handler on a thread pool.
 * CommandFactory copies the node's name, an optional timeout, each attribute as a string parameter
 * and each child node as a node parameter into a Command. CommandSession hands that command to the
 * handler's CreateResponse on an AsyncTaskRunner, tracks progress in a RunState and lets callers
 * cancel through a shared token or wait, with or without a time limit, for the answer. Exceptions
 * from the wait come back wrapped in OperationException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ellavan.AuditCore;
using Ellavan.Common.Messaging;
using Ellavan.Common.Services.Threading;
using System.Diagnostics;
// Ellavan.Common.Services.Threading (054) has a CancellationTokenSource too; the handlers take the framework's token.
using CancellationTokenSource = System.Threading.CancellationTokenSource;

internal sealed class CommandFactory
{
    internal static Command CreateCommand(IACNode node)
    {
        var command = new Command { Name = node.Name};
        // The timeout attribute holds milliseconds; when it is absent, CommandTimeout keeps the
        // Command's own default.
        var cto = node.CheckAttribute("<Command/timeout>");
        if (cto != null)
            command.CommandTimeout = TimeSpan.FromMilliseconds(cto.GetInt64());
        foreach (var attribute in node.AttributesDict.Values)
        {
            string value = null;
            // Value types not listed here leave value null, and the parameter is still added with
            // that null value.
            switch (attribute.GetValueType())
            {
                case AttributeType.Guid:
                    value = attribute.GetGuid().ToString();
                    break;
                case AttributeType.Bool:
                    value = attribute.GetBool().ToString();
                    break;
                case AttributeType.Int32:
                    value = attribute.GetInt32().ToString();
                    break;
                case AttributeType.Int64:
                    value = attribute.GetInt64().ToString();
                    break;
                case AttributeType.String:
                    value = attribute.GetString();
                    break;
                case AttributeType.Text:
                    value = attribute.GetString();
                    break;
            }
            Trace.TraceInformation("Attr {0} = {1}", attribute.Name, value);
            var c = new CommandParameter(attribute.Name, value);
            command.Parameters.Add(c);
        }

        // Child nodes follow the attributes and are passed as the node object itself, not
        // converted to a string.
        foreach (var childNode in node.ChildrenDict.Values)
        {
            var c = new CommandParameter(childNode.Name, childNode);
            command.Parameters.Add(c);
        }

        return command;
    }
}

internal sealed class CommandSession: IDisposable
{
    public CommandSession(Session session, CommandHandler handler, Response response, IThreadPool threadpool)
    {
        SetSession(session);
        myThreadPool = threadpool;
        myTask = new AsyncTaskRunner(threadpool);
        myHandler = handler;
        myCancellationTokenSource = new CancellationTokenSource();
        myResponse = response;
    }

    internal void Start(Command command)
    {
        // Only a session still in NotStarted launches the handler, so repeated Start calls do not
        // run it twice.
        if (myState == RunState.NotStarted)
        {
            myTask.Start(() => myAnswer = myHandler.CreateResponse(command, myCancellationTokenSource.Token));
            myState = RunState.Waiting;
        }
    }

    /// <summary>
    /// Only handlers whose lifetime is not Command can outlive one command and spawn children.
    /// </summary>
    internal bool IsAlive()
    {
        return myHandler.Lifetime != Lifetime.Command;
    }

    internal CommandSession CreateChild()
    {
        if (!IsAlive())
            throw new InvalidOperationException("CommandHandler is not background");
        // The child shares this session's Session, handler, Response and thread pool, but gets its
        // own runner, token source and state.
        var newInstance = new CommandSession(GetSession(), myHandler, GetResponse(), myThreadPool);
        return newInstance;
    }

    internal RunState GetState()
    {
        return myState;
    }

    /// <summary>
    /// This only signals the token; the handler must observe it, and the caller still has to wait
    /// for the task to finish.
    /// </summary>
    internal void Cancel()
    {
        myState = RunState.Cancelling;
        myCancellationTokenSource.Cancel();
    }


    internal DataResponse WaitForResult()
    {
        Trace.TraceInformation("Waiting for task completion");
        try
        {
            myTask.Wait();
            myState = RunState.Completed;
        }
        catch (Exception e)
        {
            myState = RunState.Error;
            // The error code comes from the inner exception when there is one, otherwise from the
            // caught exception.
            throw new OperationException(e.Message, e, e.InnerException != null ? e.InnerException.HResult : e.HResult);
        }
        Trace.TraceInformation("Task wait finished");
        return myAnswer;
    }

    internal bool TryGetResult(TimeSpan timeRemaining, out DataResponse response)
    {
        // On timeout the caller receives this empty response and a false return.
        response = new DataResponse(null, false);
        Trace.TraceInformation("Waiting for task completion");
        // An answer that is already stored is returned at once, without waiting.
        if (myAnswer != null)
        {
            Trace.TraceInformation("Task wait finished");
            response = myAnswer;
            myState = RunState.Completed;
            return true;
        }

        try
        {
            // The time limit is truncated to whole milliseconds, so 1.5 seconds waits 1500 ms.
            if (myTask.Wait((int)timeRemaining.TotalMilliseconds))
            {
                Trace.TraceInformation("Task wait finished");
                response = myAnswer;
                myState = RunState.Completed;
                return true;
            }
        }
        catch (Exception e)
        {
            myState = RunState.Error;
            throw new OperationException(e.Message, e, e.InnerException != null ? e.InnerException.HResult : e.HResult);
        }
        return false;
    }

    #region IDisposable

    public void Dispose()
    {
        // Children share this handler, so disposing any of them disposes the handler for all.
        if (myHandler == null)
            return;
        myHandler.Dispose();
    }

    #endregion

    #region CommandHandler Proxy
    internal Session GetSession()
    {
        return mySession;
    }

    private void SetSession(Session session)
    {
        mySession = session;
    }

    internal Response GetResponse()
    {
        return myResponse;
    }

    #endregion
    #region fields
    readonly CommandHandler myHandler;
    AsyncTaskRunner myTask;
    CancellationTokenSource myCancellationTokenSource;
    RunState myState;
    DataResponse myAnswer;
    IThreadPool myThreadPool;
    Session mySession;
    readonly Response myResponse;
    #endregion
}
