/*
 * Holds the store's opening flags. AsyncNoJournal, off by default, selects journal-off settings;
 * ExclusiveLock, on by default, only disables automatic WAL checkpoints.
 */
#region Using directives


#endregion


namespace Ellavan.Common.DcLib.Storage
{
public class Options
{
    private bool asyncNoJournal;
    private bool exclusiveLock = true;

    public Options() { }

    public bool AsyncNoJournal
    {
        get { return asyncNoJournal; }
        set { asyncNoJournal = value; }
    }

    public bool ExclusiveLock
    {
        get { return exclusiveLock; }
        set { exclusiveLock = value; }
    }
}

}
