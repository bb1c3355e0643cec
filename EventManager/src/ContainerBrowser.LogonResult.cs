// Part of EventManager (the rest of ContainerBrowser, in EventManager.cs): the results of the
// native container dialog DsBrowseForContainerW, which returns IDOK, IDCANCEL or -1 on error.
internal sealed partial class ContainerBrowser
{
    public enum LogonResult
    {
        Error = -1,
        Success = 1,
        Cancel = 2
    }
}
