/*
 * Provides small building blocks for database maintenance and impersonation. These are a
 * disposable scope that pairs bulk init and deinit actions, an interval-throttled task runner, an
 * in-memory store of per-database last-run times, and a runner that wraps actions in an
 * impersonation token. IntervalGuard reads and writes its timestamps only through
 * IDatabaseMaintainerStorage, so it works with InMemoryMaintainerStorage or any other store. Each
 * stateful class guards its shared collections with an AutoLock that is taken and then released in
 * try/finally.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ellavan.Common.Sit.Database;
using Ellavan.Common.Sit.Database.DatabaseMaintainer.Storage;
using Ellavan.Common.Sit.Database.ImpersonationRunner;
using Ellavan.Common.Sit.Impersonation;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Tracer;

/// <summary>
/// Runs the init action as soon as the scope is built and the deinit action on Dispose, so a using
/// block brackets the bulk work; both actions go through the same initiator.
/// </summary>
internal sealed class BulkInitScope : IDisposable
{
  private readonly Action deinitAction;
  private readonly Ellavan.Common.Sit.Database.Bulk.IBulkInitiator bulkInitiator;

  public BulkInitScope(Ellavan.Common.Sit.Database.Bulk.IBulkInitiator bulkInitiator, Action initAction, Action deinitAction)
  {
    this.bulkInitiator = Ellavan.Common.Sit.Throw.IfNullElseReturn<Ellavan.Common.Sit.Database.Bulk.IBulkInitiator>(bulkInitiator, StringResolver.ResolveString(159639793));
    this.deinitAction = Ellavan.Common.Sit.Throw.IfNullElseReturn<Action>(deinitAction, StringResolver.ResolveString(159639789));
    // Init runs only after both fields are checked, so a null initiator or deinit action throws
    // before any bulk work starts.
    bulkInitiator.InitBulk(initAction);
  }

  public void Dispose()
  {
    this.bulkInitiator.DeinitBulk(this.deinitAction);
  }
}

/// <summary>
/// Runs a named task for a database only when its last recorded run is older than the interval, or
/// when no run is recorded at all.
/// </summary>
internal sealed class IntervalGuard : IMaintenanceTaskRunner
{
  private readonly IDatabaseMaintainerStorage storage;
  private readonly ILockPolicy lockPolicy;
  private readonly ITracer tracer;

  public IntervalGuard(IDatabaseMaintainerStorage storage, ILockPolicy lockPolicy, ITracer tracer)
  {
    this.storage = Ellavan.Common.Sit.Throw.IfNullElseReturn<IDatabaseMaintainerStorage>(storage, StringResolver.ResolveString(159641305));
    this.lockPolicy = Ellavan.Common.Sit.Throw.IfNullElseReturn<ILockPolicy>(lockPolicy, StringResolver.ResolveString(159639694));
    this.tracer = Ellavan.Common.Sit.Throw.IfNullElseReturn<ITracer>(tracer, StringResolver.ResolveString(159639673));
  }

  public bool TryRunMaintenanceTask(
    string taskName,
    DbKey databaseKey,
    TimeSpan interval,
    Action task)
  {
    bool taskRan = false;
    // The lock is held across the read, the task and the write, so two calls through this guard
    // cannot both see an old timestamp and run the task twice; it also means the task itself runs
    // while the lock is held.
    AutoLock autoLock = new AutoLock(this.lockPolicy);
    try
    {
      DateTime dateTime;
      if (this.storage.TryGet(taskName, databaseKey, out dateTime))
      {
        // The comparison is strict. With a last run at 10:00 and a one-hour interval, a call at
        // 11:01 runs the task, while calls at 10:59 or exactly 11:00 skip it.
        if (dateTime.Add(interval) < DateTime.UtcNow)
        {
          this.tracer.Debug(StringResolver.ResolveString(159641295) + taskName + StringResolver.ResolveString(159641256));
          task();
          // The timestamp is written only after the task returns, so if the task throws nothing is
          // stored and the next call tries again; the stored time is the finish time, not the
          // start.
          this.storage.Put(taskName, databaseKey, DateTime.UtcNow);
          taskRan = true;
        }
        else
        {
          this.tracer.Debug(StringResolver.ResolveString(159641295) + taskName + StringResolver.ResolveString(159641200) + dateTime.ToString(StringResolver.ResolveString(159641157)) + StringResolver.ResolveString(159641165) + interval.ToString());
          taskRan = false;
        }
      }
      else
      {
        // No stored time means no run is recorded for this task and key, so it runs at once.
        this.tracer.Debug(StringResolver.ResolveString(159641295) + taskName + StringResolver.ResolveString(159641149));
        task();
        this.storage.Put(taskName, databaseKey, DateTime.UtcNow);
        taskRan = true;
      }
    }
    finally
    {
      ((IDisposable) autoLock).Dispose();
    }
    return taskRan;
  }
}

/// <summary>
/// Keeps last-run times in a caller-supplied map from database key to task name to time, with every
/// access serialized through the given lock policy.
/// </summary>
internal sealed class InMemoryMaintainerStorage : IDatabaseMaintainerStorage
{
  private IDictionary<DbKey, IDictionary<string, DateTime>> timestamps;
  private ILockPolicy lockPolicy;

  public InMemoryMaintainerStorage(
    IDictionary<DbKey, IDictionary<string, DateTime>> timestamps,
    ILockPolicy lockPolicy)
  {
    this.timestamps = Ellavan.Common.Sit.Throw.IfNullElseReturn<IDictionary<DbKey, IDictionary<string, DateTime>>>(timestamps, StringResolver.ResolveString(159641096));
    this.lockPolicy = Ellavan.Common.Sit.Throw.IfNullElseReturn<ILockPolicy>(lockPolicy, StringResolver.ResolveString(159639694));
  }

  public void Put(string taskName, DbKey databaseKey, DateTime lastRun)
  {
    AutoLock autoLock = new AutoLock(this.lockPolicy);
    try
    {
      IDictionary<string, DateTime> dictionary;
      // The inner map for a database is created on its first Put, so TryGet has to handle a
      // missing outer key.
      if (!this.timestamps.TryGetValue(databaseKey, out dictionary))
      {
        dictionary = new Dictionary<string, DateTime>();
        this.timestamps.Add(databaseKey, dictionary);
      }
      if (dictionary.ContainsKey(taskName))
      {
        dictionary[taskName] = lastRun;
      }
      else
      {
        dictionary.Add(taskName, lastRun);
      }
    }
    finally
    {
      ((IDisposable) autoLock).Dispose();
    }
  }

  public bool TryGet(string taskName, DbKey databaseKey, out DateTime lastRun)
  {
    AutoLock autoLock = new AutoLock(this.lockPolicy);
    try
    {
      IDictionary<string, DateTime> dictionary;
      if (this.timestamps.TryGetValue(databaseKey, out dictionary))
        return dictionary.TryGetValue(taskName, out lastRun);
      // A missing database key yields false together with DateTime's default value.
      lastRun = new DateTime();
      return false;
    }
    finally
    {
      ((IDisposable) autoLock).Dispose();
    }
  }

  public void Remove(DbKey databaseKey)
  {
    AutoLock autoLock = new AutoLock(this.lockPolicy);
    try
    {
      // Drops the recorded time of every task for that database at once.
      this.timestamps.Remove(databaseKey);
    }
    finally
    {
      ((IDisposable) autoLock).Dispose();
    }
  }
}

/// <summary>
/// Hands out wrappers that run actions under a token from the provider. It records the managed ids
/// of threads currently inside such a wrapper, so nested calls on the same thread reuse the outer
/// impersonation.
/// </summary>
internal sealed class ImpersonationContextRunner : IImpersonationContextRunner
{
  private readonly ILockPolicy lockPolicy;
  private readonly ICollection<int> impersonatedThreads;
  private readonly IProvider<ImpersonationParameters, ImpersonationToken> tokenProvider;

  public ImpersonationContextRunner(IProvider<ImpersonationParameters, ImpersonationToken> tokenProvider)
    : this()
  {
    this.tokenProvider = Ellavan.Common.Sit.Throw.IfNullElseReturn<IProvider<ImpersonationParameters, ImpersonationToken>>(tokenProvider, StringResolver.ResolveString(159641456));
  }

  private ImpersonationContextRunner()
  {
    impersonatedThreads = new HashSet<int>();
    lockPolicy = new MonitorResourceLock();
  }

  public Action<Action> GetImpersonationContextRunner(
    bool impersonate,
    string userName,
    string domain)
  {
    // When impersonation is off the result is null rather than a pass-through wrapper, so callers
    // must check it before invoking it.
    if (impersonate)
      return action => this.RunImpersonated(action, userName, domain);
    return null;
  }

  private void RunImpersonated(Action action, string userName, string domain)
  {
    // Re-entrant path: an action started inside another impersonated action on this thread runs
    // directly, without fetching a second token.
    if (this.IsImpersonatingCurrentThread())
    {
      action();
    }
    else
    {
      // The token context is opened before the thread is marked and disposed after it is unmarked,
      // so the mark never outlives the token.
      ImpersonationTokenContext impersonationTokenContext = new ImpersonationTokenContext(this.tokenProvider.Get(new ImpersonationParameters(userName, domain)));
      try
      {
        ImpersonationScope scope = new ImpersonationScope(this);
        try
        {
          action();
        }
        finally
        {
          scope.Dispose();
        }
      }
      finally
      {
        ((IDisposable) impersonationTokenContext).Dispose();
      }
    }
  }

  private bool IsImpersonatingCurrentThread()
  {
    AutoLock autoLock = new AutoLock(this.lockPolicy);
    try
    {
      return this.impersonatedThreads.Contains(Thread.CurrentThread.ManagedThreadId);
    }
    finally
    {
      ((IDisposable) autoLock).Dispose();
    }
  }

  private void MarkCurrentThread()
  {
    AutoLock autoLock = new AutoLock(this.lockPolicy);
    try
    {
      this.impersonatedThreads.Add(Thread.CurrentThread.ManagedThreadId);
    }
    finally
    {
      ((IDisposable) autoLock).Dispose();
    }
  }

  private void UnmarkCurrentThread()
  {
    AutoLock autoLock = new AutoLock(this.lockPolicy);
    try
    {
      this.impersonatedThreads.Remove(Thread.CurrentThread.ManagedThreadId);
    }
    finally
    {
      ((IDisposable) autoLock).Dispose();
    }
  }

  /// <summary>
  /// Marks the current thread for its lifetime. The constructor throws if the thread is already
  /// marked; RunImpersonated creates a scope only after checking that the thread is not marked.
  /// </summary>
  private sealed class ImpersonationScope : IDisposable
  {
    private readonly ImpersonationContextRunner owner;

    public ImpersonationScope(ImpersonationContextRunner owner)
    {
      if (owner.IsImpersonatingCurrentThread())
        throw new InvalidOperationException(StringResolver.ResolveString(159641551));
      this.owner = owner;
      owner.MarkCurrentThread();
    }

    public void Dispose()
    {
      this.owner.UnmarkCurrentThread();
    }
  }
}

internal sealed class UnthrottledGate : IMaintenanceTaskRunner
{
  public bool TryRunMaintenanceTask(
    string taskName,
    DbKey databaseKey,
    TimeSpan interval,
    Action task)
  {
    return true;
  }
}
