/*
 * Runs a data classification receiver under a lock. Run starts the receiver while holding the lock
 * from the given lock policy. On cancellation it asks the receiver to suspend, logs that, and
 * returns normally. Any other exception is logged and rethrown to the caller.
 */
using System;
using Common.Logging;
using Ellavan.Common.DcLib;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Logging;

#nullable enable

/// <summary>
///     Задача мониторинга DataClassification.
/// </summary>
internal sealed class DcReceiverRunner
{
    #region Fields

    private readonly ILockPolicy _lockPolicy;
    private readonly IDcReceiver _receiver;

    #endregion Fields

    #region Ctor

    /// <exception cref="ArgumentNullException">
    ///     <paramref name="receiver"/> or <paramref name="lockPolicy"/> is <c>null</c>.
    /// </exception>
    public DcReceiverRunner(IDcReceiver receiver,
                            ILockPolicy lockPolicy)
    {
        _receiver = Throw.IfNullElseReturn(receiver, nameof(receiver));
        _lockPolicy = Throw.IfNullElseReturn(lockPolicy, nameof(lockPolicy));
    }

    #endregion Ctor

    #region Logging

    private static readonly ILog Log = LogManager.GetCurrentClassLogger();

    #endregion Logging

    /// <summary>
    ///     Запустить задачу
    /// </summary>
    public void Run()
    {
        try
        {
            RunImpl();
        }
        catch (OperationCanceledException)
        {
            // The callback logs when the suspension completes. The cancellation itself is
            // swallowed here, so Run returns normally.
            _receiver.SuspendAsync(() => Log.Debug("Приостановка мониторинга завершена."));
            LogUtils.LogOperationCanceled(Log);
        }
        catch (Exception ex)
        {
            Log.Error(ex);
            // A bare throw rethrows the exception with its original stack trace after it is
            // logged.
            throw;
        }
    }

    private void RunImpl()
    {
        Log.Debug("Захватываем блокировку объекта.");

        // The lock is released when the using block exits, whether Start returns or throws.
        using (new AutoLock(_lockPolicy))
        {
            _receiver.Start();
        }
    }
}
