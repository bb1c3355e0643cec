/*
 * Base for collectors that run one command, turn each result row into an object, and stream the
 * kept objects to a consumer while raising ObjectCollected for them. Initialize must supply the
 * context, filter, version, token and logger before Execute is called. Execute runs WriteData,
 * logs cancellations, SQL errors and other failures, then rethrows. The consumer is created on the
 * first row, completed after the reader closes without error, and disposed in a finally block.
 */
using CancellationToken = Ellavan.Common.Sit.Cancellation.CancellationToken;
using System;
using System.Data;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.LogUtils;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;


internal abstract class SnapshotCollectorBase<T> where T:SitObject
{
    #region Fields
    protected ISqlContext Database;
    protected PathFilter SecurityFilter;
    protected Version ServerVersion;
    protected CancellationToken Cancellation;
    protected CollectLogger Logger;

    /// <summary>
    /// Set only by Initialize. Execute throws InvalidOperationException while this is false.
    /// </summary>
    private bool _initialized;
    #endregion

    #region Members

    public abstract SitObjectType ObjectKind { get; }

    protected abstract string DisplayName();

    #region Utils

    protected abstract IDbCommand CreateCommand();

    protected abstract T ReadObject(IDataReader row);

    protected abstract IDisposableConsumer<T> CreateConsumer();
    #endregion
    #endregion

    #region Methods

    public event EventHandler<SitEventArgs> ObjectCollected;

    /// <summary>
    /// Gates only the event. When false, objects still reach the consumer, but OnObjectCollected
    /// returns before notifying handlers.
    /// </summary>
    public bool IsRunning { get; set; }

    public void Execute()
    {
        if (!_initialized)
        {
            throw new InvalidOperationException(String.Format("Collector {0} is not initialized", ObjectKind));
        }
        try
        {
            WriteData();
        }
        catch (OperationCanceledException)
        {                               
            Logger.TraceInformation("Collection of " + DisplayName() + " is cancelled");
            // Each catch only logs, and the bare throw keeps the original stack trace for the
            // caller.
            throw;
        }
        catch (SqlCommandException ex)
        {                
            // The command text is logged ahead of the exception, so the failing query appears in
            // the trace.
            Logger.TraceError(String.Format("Failed to perform collection of {0} because of SQL error - {1}{2}{3}", DisplayName(), ex.CommandText,Environment.NewLine, ex));
            throw;
        }
        catch (Exception e)
        {                
            Logger.TraceError(String.Format("Failed to perform collection of {0} because of{1} {2}", DisplayName(), Environment.NewLine, e));
            throw;
        }
    }

    protected void Initialize(ISqlContext database, PathFilter securityFilter, Version serverVersion, CancellationToken cancellation, CollectLogger logger)
    {
        Database = database;
        SecurityFilter = securityFilter;
        ServerVersion = serverVersion;            
        Cancellation = cancellation;
        Logger = logger;
        _initialized = true;
    }

    // Identifies object that should be excluded by the security filter
    protected virtual bool IsExcluded(T o)
    {
        // When no filter is set, nothing is excluded.
        if (SecurityFilter == null)
            return false;

        // Objects that are not SitSecurableObject cannot be matched against the path filter, so
        // they are kept.
        SitSecurableObject securable = o as SitSecurableObject;
        if (securable == null)
            return false;
        else
            return SecurityFilter.IsExcluded(securable);
    }

    /// <summary>
    /// Override this to suppress the event for some objects. Those objects are still written to the
    /// consumer.
    /// </summary>
    protected virtual bool ShouldRaise(T o)
    {
        return true;
    }

    private void WriteData()
    {
        // Declared outside the try so the finally can dispose it even when reading, ReadObject or
        // Put throws.
        IDisposableConsumer<T> consumer = null;
        try
        {
            using (IDbCommand command = CreateCommand())
            using (IDataReader reader = command.ExecuteReader(CommandBehavior.Default))
            {
                // Counts every row read, including rows that ReadObject returns null for or that
                // the filter excludes. The logged count can therefore exceed the number of objects
                // written.
                int objectsCount = 0;

                DateTime startTime = DateTime.UtcNow;
                while (reader.Read())
                {
                    // Checked once per row. A cancel takes effect at the next row, and the
                    // exception passes through the finally, which disposes the consumer without
                    // calling Complete.
                    Cancellation.ThrowIfCancellationRequested();

                    objectsCount++;

                    // With zero rows no consumer is created, so Complete and Dispose are both
                    // skipped.
                    if (consumer == null)
                    {
                        consumer = CreateConsumer();
                    }

                    T obj = ReadObject(reader);
                    if (obj != null && !IsExcluded(obj))
                    {
                        consumer.Put(obj);
                        OnObjectCollected(obj);
                    }
                }

                DateTime finishTime = DateTime.UtcNow;

                LogStatistics(startTime, finishTime, objectsCount);
            }
            // Reached only when reading finished without an exception, and only after the reader
            // and command are disposed.
            if (consumer != null)
            {
                consumer.Complete();
            }
        }
        finally
        {
            if (consumer != null)
            {
                consumer.Dispose();
            }
        }
    }

    protected void OnObjectCollected(T obj)
    {
        if (!IsRunning)
        {
            return;
        }

        if (!ShouldRaise(obj))
        {
            return;
        }

        // Copying to a local means an unsubscribe between the null check and the call cannot turn
        // the call into a null invoke.
        EventHandler<SitEventArgs> handler = ObjectCollected;
        if (handler == null) return;

        SitEventArgs args = new SitEventArgs();
        args.SetObject(obj);
        handler(this, args);
    }

    private void LogStatistics(DateTime startTime, DateTime finishTime, int objectsCount)
    {
        // Per-object timing is skipped for zero rows, which avoids dividing by zero.
        if (objectsCount != 0)
        {
            // A tick is 100 ns, so dividing by 10000 yields milliseconds. For example, 25,000,000
            // ticks gives 2500 ms, and with 500 objects that is 5.00 ms each.
            double totalMilliseconds = Convert.ToDouble((finishTime - startTime).Ticks) / 10000d;
            double singleObjectMilliseconds = totalMilliseconds / objectsCount;
            Logger.TraceInformation(String.Format("{0} enumeration job done. Collected {1} objects", DisplayName(), objectsCount));
            Logger.TraceInformation("Collection time of " + DisplayName() + ": " + totalMilliseconds.ToString("F2") + " ms, approx for a single object: " + singleObjectMilliseconds.ToString("F2"));
            return;
        }

        Logger.TraceInformation(String.Format("{0} enumeration job done. Collected {1} objects", DisplayName(), objectsCount));
    }

    #endregion
}
