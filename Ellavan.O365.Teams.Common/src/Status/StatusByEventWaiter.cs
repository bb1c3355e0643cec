/*
 * Waits for an event handler to report a completion code other than None, polling through a
 * RetryHelper. DoHandleEvents turns a None result into StatusNotReady, and that is the only
 * exception the retry predicate retries on. The result is cached in _completionStatus, which Wait
 * and the CompletionCode property share.
 */
using System;
using System.Threading;
using Ellavan.O365.Teams.Common.Events;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Utils;

namespace Ellavan.O365.Teams.Common.Status
{
  public class StatusByEventWaiter : IStatusWaiter
  {
    private readonly IEventHandler _eventHandler;
    private readonly CancellationToken _cancellationToken;
    private CompletionCode _completionStatus;

    public StatusByEventWaiter(IEventHandler eventHandler, CancellationToken cancellationToken)
    {
      _eventHandler = eventHandler;
      _cancellationToken = cancellationToken;
    }

    /// <summary>
    /// While no code is cached, each read polls the handler once. A None answer is returned without
    /// being stored, so the next read polls again; a non-None code is kept and never re-polled.
    /// </summary>
    public CompletionCode CompletionCode
    {
      get
      {
        if (_completionStatus == CompletionCode.None)
        {
          try
          {
            _completionStatus = DoHandleEvents();
          }
          catch (StatusNotReady)
          {
            return CompletionCode.None;
          }
        }
        return _completionStatus;
      }
    }

    public void Dispose()
    {
    }

    public CompletionCode Wait(TimeSpan wait, TimeSpan pollInterval)
    {
      try
      {
        var pollIntervalInt = Convert.ToInt32(pollInterval.TotalMilliseconds);
        int retryNumber;
        // The retry count is the wait divided by the poll interval, rounded half to even: 1250 ms
        // over 500 ms gives 2.5, which rounds to 2. With a zero interval the count is the wait in
        // milliseconds. Convert.ToInt32 throws OverflowException for values beyond int range, and
        // this method does not catch it.
        if (pollIntervalInt != 0)
          retryNumber = Convert.ToInt32(Math.Round(wait.TotalMilliseconds / pollIntervalInt));
        else
          retryNumber = Convert.ToInt32(Math.Round(wait.TotalMilliseconds));

        var retryHelper = new RetryHelper(exception => exception is StatusNotReady, retryNumber, pollIntervalInt,
          1, false, true);
        _completionStatus = retryHelper.Execute(DoHandleEvents, _cancellationToken);
        Logger.Info($"DataCollectionCompletionStatus: {_completionStatus}");
        return _completionStatus;
      }
      catch (StatusNotReady)
      {
        Logger.Warning("Data collection completion status can not be defined.");
        return CompletionCode.None;
      }
    }

    private CompletionCode DoHandleEvents()
    {
      var result = _eventHandler.HandleEvents();
      if (result != CompletionCode.None)
        return result;

      throw new StatusNotReady();
    }
  }
}
