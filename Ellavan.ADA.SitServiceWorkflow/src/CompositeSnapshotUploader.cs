/*
 * Forwards every snapshot-uploader call to each uploader in an array, in array order. If one
 * uploader throws, the exception is written to the trace and not rethrown, so the remaining
 * uploaders still run and the caller never sees the failure.
 */
using System;
using System.Diagnostics;
using Ellavan.Common.StateInTimeUpload;

internal sealed class CompositeSnapshotUploader
    : ISnapshotUploader, IDisposable
{
    private readonly ISnapshotUploader[] m_Uploaders;

    public CompositeSnapshotUploader(ISnapshotUploader[] snapshotUploaders)
    {
        // The array is kept as given and is not copied. A null array makes every later call throw,
        // because the foreach runs outside the per-uploader try block.
        m_Uploaders = snapshotUploaders;
    }

    #region ISnapshotUploader Members

    public void Append(IConfRepObject confRepObject)
    {
        ExecuteAndPassExceptions(uploader => uploader.Append(confRepObject));
    }

    public void Append(HierarchicalData hierarchicalData)
    {
        ExecuteAndPassExceptions(uploader => uploader.Append(hierarchicalData));
    }

    public void Commit()
    {
        ExecuteAndPassExceptions(uploader => uploader.Commit());
    }

    private void ExecuteAndPassExceptions(Action<ISnapshotUploader> action)
    {
        foreach (var uploader in m_Uploaders)
        {
            // Each uploader gets its own closure so the try/catch below covers one uploader at a
            // time; a failure in the first uploader does not skip the second.
            Action a = () => action(uploader);

            ExecuteAndPassExceptions(a);
        }
    }

    private void ExecuteAndPassExceptions(Action action)
    {
        try
        {
            action();
        }
        catch (Exception exc)
        {
            // Concatenating the delegate puts its type name into the message, not the target
            // uploader.
            var message = "Error occured during executing action [" + action + "]. " + exc.Message + ".";
            Trace.TraceError(message);
        }
    }

    public void Dispose()
    {
        // Uploaders that do not implement IDisposable are skipped. A failing Dispose is traced
        // like any other call.
        ExecuteAndPassExceptions(uploader =>
                                     {
                                         var disposable = uploader as IDisposable;
                                         if (disposable != null)
                                             disposable.Dispose();
                                     });
    }

    #endregion
}
