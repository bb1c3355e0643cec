// Part of EllaVan.SnapInLib, missing from the tree and written from its caller (027 QuickReportUserControl):
// a control that asks the console's nodes for an action through its Notify event.
namespace EllaVan.SnapInLib
{
    public interface INotifier
    {
        event NotifyEventHandler Notify;
    }
}
