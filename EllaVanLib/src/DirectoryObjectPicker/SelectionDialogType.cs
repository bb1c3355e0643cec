// Part of EllaVanLib, missing from the tree and written from its caller (137 PEN provider): the kinds
// of directory objects the object picker lists.
namespace EllaVanLib.DirectoryObjectPicker
{
    public enum SelectionDialogType
    {
        /// <summary>Organizational units.</summary>
        OrganizationalUnit,
        /// <summary>Containers (organizational units and containers).</summary>
        lstContainer
    }
}
