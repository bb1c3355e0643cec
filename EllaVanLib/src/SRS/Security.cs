// Part of EllaVanLib, missing from the tree and written from its caller (156 SqlRolesMgrDlg): the report
// server role through which the SQL Report Viewer's users are let see the reports.
namespace EllaVanLib.SRS.Security
{
    public static class MgrTask
    {
        public static class TaskView
        {
            /// <summary>The role's name on the report server: a fixed GUID, so it cannot clash with a role users make.</summary>
            public const string Name_GUID = "{6F0B2C52-3D64-4E07-9B1A-7E5A1C2D9F40}";
        }
    }
}
