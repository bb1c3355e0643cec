/*
 * Records error and warning messages per context in a stored ContextStatuses object and throttles
 * repeats. A message whose text and level match a stored entry is re-stored and logged only once
 * more than throttlingPeriod has passed since it last passed. Each add reads the object (or a new
 * T), updates the context's list through TryHandleCurrentState, sends non-empty messages to the
 * abstract log hooks, and writes back. A throttled add writes nothing. Clear writes only when the
 * context existed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Sit.StatusStorage.Entity;

namespace Ellavan.Spa.Common.Sit.StatusStorage
{
  internal abstract class StatusClientStorageAccessor<T> : IStatusClient where T : ContextStatuses, new()
  {
    protected readonly IStorageAccessor<T> storageAccessor;
    protected readonly TimeSpan throttlingPeriod;

    protected abstract void PassErrorToLogCore(string error);
    protected abstract void PassWarningToLogCore(string warning);

    public StatusClientStorageAccessor(IStorageAccessor<T> storageAccessor, TimeSpan throttlingPeriod)
    {
      this.storageAccessor = Throw.IfNullElseReturn(storageAccessor, nameof(storageAccessor));
      this.throttlingPeriod = throttlingPeriod;
    }

    public void Clear(string context)
    {
      var prevStatus = storageAccessor.Get();

      // With empty storage, ?. yields null and == true turns that into false, so nothing is
      // written.
      if (prevStatus?.Statuses.ContainsKey(context) == true)
      {
        prevStatus.Statuses.Remove(context);

        storageAccessor.Set(prevStatus);
      }
    }

    public void AddError(string context)
    {
      // The message is null: it is throttled like any text, since string.Equals matches two nulls,
      // but it is never logged.
      AddError(context, null);
    }

    public void AddWarning(string context)
    {
      AddWarning(context, null);
    }

    public void AddError(string context, string appendContext)
    {
      var status = storageAccessor.Get() ?? new T();

      var status2Add = status.Statuses.TryGetValue(context, null);

      // A false result means the message was throttled, so both the log and the write are skipped.
      if (TryHandleCurrentState(status2Add, appendContext, StatusLevel.Failed, out var newStatus2Add))
      {
        PassErrorToLog(appendContext);

        // This assignment is needed when the list was newly created. For an existing list it
        // stores the same reference.
        status.Statuses[context] = newStatus2Add;

        storageAccessor.Set(status);
      }
    }

    public void AddWarning(string context, string appendContext)
    {
      var status = storageAccessor.Get() ?? new T();

      var status2Add = status.Statuses.TryGetValue(context, null);

      if (TryHandleCurrentState(status2Add, appendContext, StatusLevel.Warning, out var newStatus2Add))
      {
        PassWarningToLog(appendContext);

        status.Statuses[context] = newStatus2Add;

        storageAccessor.Set(status);
      }
    }

    private bool TryHandleCurrentState(List<StatusState> items, string newMessage, StatusLevel newLevel, out List<StatusState> newStatus2Add)
    {
      newStatus2Add = items ?? new List<StatusState>();

      var currDateTime = DateTime.UtcNow;
      // Entries match on message text only; the level is compared next. A stored warning "x"
      // followed by an error "x" differs in level, so it passes at once and the entry becomes
      // Failed.
      var curState = newStatus2Add.FirstOrDefault(x => string.Equals(x.Message, newMessage));

      // Example: with a throttling period of 5 minutes, the same error last passed 3 minutes ago
      // gives 3 > 5, which is false, so nothing changes. At 6 minutes it passes and the entry gets
      // the new time.
      var shouldPass = curState != null && curState.Level.Equals(newLevel)
        ? PassThrottling(curState.LastPassed, currDateTime)
        : true;

      if (shouldPass)
      {
        // Removing before adding keeps repeated passes of one message from growing the list, and
        // it moves that message to the end.
        if (curState != null)
          newStatus2Add.Remove(curState);

        newStatus2Add.Add(new StatusState(newMessage, currDateTime, newLevel));
      }

      return shouldPass;
    }

    private bool PassThrottling(DateTime prevDateTime, DateTime curDateTime)
    {
      var diff = curDateTime - prevDateTime;

      // The comparison is strict: a gap exactly equal to the period is still throttled.
      return diff > this.throttlingPeriod;
    }

    private void PassErrorToLog(string error)
    {
      // An empty message still updates storage; it just isn't logged.
      if (string.IsNullOrEmpty(error))
        return;

      PassErrorToLogCore(error);
    }

    private void PassWarningToLog(string warning)
    {
      if (string.IsNullOrEmpty(warning))
        return;

      PassWarningToLogCore(warning);
    }
  }
}
