/*
 * Names the lists that code selects by enum member; values are implicit from 0, so inserting a
 * member shifts later numbers.
 */
namespace Ellavan.ADA.Common.EllavanLists
{
    public enum UserListNames
    {
        AalCmdletPaths,
        AalUnomitComputerAccount,
        AALServerList,
        OmitObjListGp,
        GroupsId,
        ObjectSyntax,
        DirSyncDcList,
        AalADCmdletList,
        OmitInEcrCmdletList,
        // Lists the group policy collector (017) reads.
        SrvDcList,
        OmitNativeGPO
    }
}
