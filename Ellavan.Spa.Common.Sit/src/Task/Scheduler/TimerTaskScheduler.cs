/*
 * Runs one recurring action per context key, each on its own one-shot System.Timers.Timer, and
 * keeps all per-key state in a dictionary guarded by a single lock. Schedule arms the timer with
 * the period. Each elapse looks up the key, marks it running, and invokes the action outside the
 * lock with that key's cancellation token. Cancellation or failure is then reported through the
 * events or the log. Finally the timer is re-armed with the period, or with 1 ms if a force
 * arrived during the run. Force, cancel and period changes only touch the shared state under the
 * same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

using Common.Logging;

using Timer = System.Timers.Timer;

namespace Ellavan.Spa.Common.Sit.Task.Scheduler
{
    internal class TimerTaskScheduler<TContext> : ITaskScheduler<TContext>, IDisposable
    {
        private readonly object syncRoot;

        /// <summary>
        /// Maps each context to its timer state; it is read and changed only while syncRoot is
        /// held.
        /// </summary>
        private readonly Dictionary<TContext, TimerContainer> timers;
        private bool disposedValue = false;

        /// <summary>
        /// The backing events are private; subscribers attach through OnTaskFailed and
        /// OnTaskCancelled, and when none are attached the notifier methods write to the log
        /// instead.
        /// </summary>
        private event TaskFailedEventHandler<TContext> TaskFailed;
        private event TaskCancelledEventHandler<TContext> TaskCancelled;

        private readonly ILog logger = LogManager .GetCurrentClassLogger();

        public TimerTaskScheduler()
        {
            syncRoot = new object();
            timers = new Dictionary<TContext, TimerContainer>();
        }

        public event TaskFailedEventHandler<TContext> OnTaskFailed
        {
            add => TaskFailed += value;
            remove => TaskFailed -= value;
        }

        public event TaskCancelledEventHandler<TContext> OnTaskCancelled
        {
            add => TaskCancelled += value;
            remove => TaskCancelled -= value;
        }

        public bool IsScheduled(TContext x)
        {
            lock (syncRoot)
            {
                ThrowIfDisposed();

                return IsScheduledImpl(x);
            }
        }

        public bool TryForce(TContext x)
        {
            lock (syncRoot)
            {
                ThrowIfDisposed();

                return TryForceImpl(x);
            }
        }

        public bool TryCancel(TContext x)
        {
            lock (syncRoot)
            {
                ThrowIfDisposed();

                return TryCancelImpl(x);
            }
        }

        public SetPeriodResult TrySetNextSchedulePeriod(TContext x, TimeSpan y)
        {
            lock (syncRoot)
            {
                ThrowIfDisposed();

                return TrySetNextSchedulePeriodImpl(x, y);
            }
        }

        public void Schedule(Action<CancellationToken> x, TContext y, TimeSpan z)
        {
            lock (syncRoot)
            {
                ThrowIfDisposed();

                Throw.IfNull(x, nameof(x));

                ScheduleImpl(x, y, z);
            }
        }

        public void Dispose()
        {
            lock (syncRoot)
            {
                // Repeated calls return early. disposedValue is set in finally, so even if
                // cancelling the timers throws, the scheduler counts as disposed and later public
                // calls throw ObjectDisposedException.
                if (disposedValue)
                {
                    return;
                }

                try
                {
                    DisposeImpl();
                }
                finally
                {
                    disposedValue = true;
                }
            }
        }

        private bool IsScheduledImpl(TContext x)
        {
            return timers.ContainsKey(x);
        }

        /// <summary>
        /// Returns false for an unknown key. During a run it only sets the forced flag, so
        /// AfterScheduleIteration re-arms with 1 ms. Otherwise, assigning a 1 ms Interval restarts
        /// the pending countdown, so the task fires almost at once instead of waiting out the
        /// period.
        /// </summary>
        private bool TryForceImpl(TContext x)
        {
            if (!TryGetTimerImpl(x, out var timer))
            {
                return false;
            }

            if (timer.IsRunning())
            {
                timer.SetForced(true);
            }
            else
            {
                timer.GetTimer().Interval = 1.0;
            }

            return true;
        }

        private bool TryCancelImpl(TContext x)
        {
            if (!TryGetTimerImpl(x, out _))
            {
                return false;
            }

            // The token is cancelled before the timer is stopped. A run already in progress still
            // holds the container after the key is removed below, so AfterScheduleIteration sees
            // the cancellation and skips re-arming.
            timers[x].GetTokenSource().Cancel();
            timers[x].GetTokenSource().Dispose();

            timers[x].GetTimer().Stop();
            timers[x].GetTimer().Dispose();

            timers.Remove(x);

            return true;
        }

        /// <summary>
        /// Only the stored period changes, compared as an exact double of milliseconds; a pending
        /// countdown keeps its old interval. Example: with a period of 5000 ms, a new value of
        /// 10000 ms returns PeriodSetted. The next elapse still comes after 5000 ms, and later ones
        /// after 10000 ms.
        /// </summary>
        private SetPeriodResult TrySetNextSchedulePeriodImpl(TContext x, TimeSpan y)
        {
            if (!TryGetTimerImpl(x, out var timer))
            {
                return SetPeriodResult.NotScheduled;
            }

            if (timer.GetPeriod() == y.TotalMilliseconds)
            {
                return SetPeriodResult.ScheduledWithSamePeriod;
            }

            timer.SetPeriod(y.TotalMilliseconds);

            return SetPeriodResult.PeriodSetted;
        }

        /// <summary>
        /// Throws for a key already present, so a context must be cancelled before it is scheduled
        /// again. The timer fires once per arming, so every further run depends on
        /// AfterScheduleIteration.
        /// </summary>
        private void ScheduleImpl(Action<CancellationToken> x, TContext y, TimeSpan z)
        {
            if (timers.ContainsKey(y))
            {
                throw new InvalidOperationException($"Task {y} is already scheduled");
            }

            timers[y] = new TimerContainer(y, x, CreateTimer(y), z.TotalMilliseconds);
            timers[y].GetTimer().Interval = timers[y].GetPeriod();
            timers[y].GetTimer().Start();
        }

        private Timer CreateTimer(TContext x)
        {
            Timer timer = new Timer
            {
                AutoReset = false
            };
            // The handler captures the context rather than the container, so an elapse after
            // cancellation finds no entry and returns.
            timer.Elapsed += (_, __) => CatchAndHandleErrors(x);

            return timer;
        }

        /// <summary>
        /// Runs on a timer thread. The lookup and the running flag are handled under the lock, but
        /// the task itself runs outside it, so public calls are not blocked for the length of a
        /// run. An elapse for a removed key, or one arriving while a run is still marked, is
        /// dropped.
        /// </summary>
        private void CatchAndHandleErrors(TContext x)
        {
            Exception unhandledException = default;
            if (!TryGetTimer(x, out var timer))
            {
                return;
            }

            if (!TryForce(timer))
            {
                return;
            }

            try
            {
                timer.GetTask().Invoke(timer.GetTokenSource().Token);
            }
            catch (OperationCanceledException)
            {
                NotifyTaskCanceled(x);
            }
            catch (Exception x1)
            {
                unhandledException = x1;
                NotifyTaskFailed(x, unhandledException);
            }
            finally
            {
                // Runs after success, cancellation or failure alike, so a task that throws is
                // still rescheduled unless its token was cancelled.
                AfterScheduleIteration(timer);
            }
        }

        private bool TryGetTimer(TContext x, out TimerContainer y)
        {
            lock (syncRoot)
            {
                return TryGetTimerImpl(x, out y);
            }
        }

        private bool TryGetTimerImpl(TContext x, out TimerContainer y)
        {
            return timers.TryGetValue(x, out y);
        }

        /// <summary>
        /// Claims the run by setting the running flag under the lock. It returns false when a run
        /// is already marked, so runs of one context never overlap.
        /// </summary>
        private bool TryForce(TimerContainer x)
        {
            lock (syncRoot)
            {
                if (x.IsRunning())
                {
                    return false;
                }

                x.SetRunning(true);

                return true;
            }
        }

        /// <summary>
        /// Clears the running flag and re-arms the one-shot timer by assigning Interval, which
        /// starts it again after it has fired. A cancelled container is left stopped. A force
        /// requested during the run takes precedence over the period: the flag is consumed and the
        /// next run follows after 1 ms.
        /// </summary>
        private void AfterScheduleIteration(TimerContainer x)
        {
            lock (syncRoot)
            {
                x.SetRunning(false);

                if (x.GetTokenSource().IsCancellationRequested)
                {
                    return;
                }

                if (x.IsForced())
                {
                    x.SetForced(false);
                    x.GetTimer().Interval = 1.0;
                }
                else
                {
                    x.GetTimer().Interval = x.GetPeriod();
                }
            }
        }

        private void NotifyTaskFailed(TContext x, Exception y)
        {
            if (TaskFailed != null)
            {
                TaskFailed.Invoke(this, new TaskFailedEventArgs<TContext>(x, y));
                return;
            }

            logger.ErrorFormat("Task {0} is failed.{1}{2}", x, Environment.NewLine, y);
        }

        private void NotifyTaskCanceled(TContext x)
        {
            if (TaskCancelled != null)
            {
                TaskCancelled.Invoke(this, new TaskCancelledEventArgs<TContext>(x));
                return;
            }

            logger.InfoFormat("Task {0} is canceled.", x);
        }

        private void DisposeImpl()
        {
            // The keys are copied with ToList because TryCancelImpl removes entries, and removing
            // from the dictionary while enumerating its Keys would throw.
            foreach (var timerKey in timers.Keys.ToList())
            {
                TryCancelImpl(timerKey);
            }
        }

        private void ThrowIfDisposed()
        {
            if (disposedValue)
            {
                throw new ObjectDisposedException(null);
            }
        }

        /// <summary>
        /// Per-context state: the action, its timer, its cancellation source, the period in
        /// milliseconds, and the running and forced flags. The scheduler changes the period and
        /// flags only while holding syncRoot.
        /// </summary>
        private sealed class TimerContainer
        {
            private readonly TContext context;
            private readonly Action<CancellationToken> task;
            private readonly Timer timer;
            private readonly CancellationTokenSource tokenSource;
            private double period;
            private bool isRunning;
            private bool isForced;

            public TimerContainer(TContext x, Action<CancellationToken> y, Timer z, double w)
            {
                context = x;
                task = y;
                timer = z;
                tokenSource = new CancellationTokenSource();
                SetPeriod(w);
                SetRunning(false);
                SetForced(false);
            }

            public TContext GetContext() => context;

            public Action<CancellationToken> GetTask() => task;

            public Timer GetTimer() => timer;

            public CancellationTokenSource GetTokenSource() => tokenSource;

            public double GetPeriod() => period;

            public void SetPeriod(double x) => period = x;

            public bool IsRunning() => isRunning;

            public void SetRunning(bool x) => isRunning = x;

            public bool IsForced() => isForced;

            public void SetForced(bool x) => isForced = x;
        }
    }
}
