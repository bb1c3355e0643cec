/*
 * Kinds of change or access recorded for an item, including failed variants and combined outcomes
 * such as an addition that was later removed.
 */
namespace Ellavan.O365.Teams.Changes.Model
{
    public enum ActionType
    {
        None,
        Added,
        Removed,
        Modified,
        AddFailed,
        RemoveFailed,
        ModifyFailed,
        Read,
        ReadFailed,
        Renamed,
        Moved,
        /// <summary>
        /// Moved takes 10 implicitly, so the value 11 is left unassigned.
        /// </summary>
        RenameFailed = 12,
        MoveFailed = 13,
        CheckedIn = 14,
        CheckedOut = 15,
        DiscardedCheckOut = 16,
        Copied = 20,
        ControlAccess = 101,
        AddedAndRemoved = 102,
        ModifiedAndRevertedBack = 103,
    }
}
