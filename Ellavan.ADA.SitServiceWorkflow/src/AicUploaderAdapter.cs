/*
 * Lets an AIC snapshot uploader serve as an uploader context. Appends and commits go straight to
 * the wrapped uploader, while the open flag lives only in this adapter. Open just sets that flag
 * and does not touch the wrapped uploader. Close clears the flag and disposes the wrapped
 * uploader, so the adapter owns it from construction on. Refresh is not supported.
 */
using Ellavan.Common.StateInTimeUpload;
using Ellavan.ADA.AicIntegration;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

internal sealed class AicUploaderAdapter : ISnapshotUploaderContext, ISnapshotUploader
{
    private Ellavan.ADA.AicIntegration.AicSnapshotUploader m_baseUploader;

    private bool m_isOpen;

    public AicUploaderAdapter(Ellavan.ADA.AicIntegration.AicSnapshotUploader baseUploader)
    {
        m_baseUploader = baseUploader;
    }

    public bool IsOpen => m_isOpen;

    private void SetOpenState(bool isOpen)
    {
        m_isOpen = isOpen;
    }

    public void Append(IConfRepObject confRepObject)
    {
        m_baseUploader.Append(confRepObject);
    }

    public void Append(HierarchicalData hierarchicalData)
    {
        m_baseUploader.Append(hierarchicalData);
    }

    public void Close()
    {
        // The flag is cleared before disposal, so IsOpen already reads false even if Dispose
        // throws.
        SetOpenState(false);
        m_baseUploader.Dispose();
    }

    public void Commit()
    {
        m_baseUploader.Commit();
    }

    public void Open()
    {
        SetOpenState(true);
    }

    public void Refresh()
    {
        throw new System.NotSupportedException();
    }
}
