/*
 * Int-backed codes for changes to an item and their failures; ctRenameFailed is pinned to 12,
 * leaving 11 unused, and ctControlAccess restarts numbering at 101.
 */
namespace SCMLib.DatabaseManagement
{
    public enum ChangeType
        :int
    {
        ctNone
        ,ctAdd					
        ,ctRemove				
        ,ctModify

        ,ctAddFailed
        ,ctRemoveFailed
        ,ctModifyFailed
        
        ,ctRead
        ,ctReadFailed

        ,ctRename
        ,ctMove
        ,ctRenameFailed = 12
        ,ctMoveFailed

        ,ctControlAccess = 101
        ,ctAddedAndRemoved
        ,ctModifiedAndRevertedBack
    }
}
