// Written from its callers (NetApiUtils, the LocalGroup page searches, GroupMembersLookup): the
// netapi32 declarations were lost from this assembly. Standard layouts (lmaccess.h); here the
// calls fail at run time and the callers' own error path runs.
using System;
using System.Runtime.InteropServices;

namespace Ellavan.Common.SitLib.GroupMembers.NetApi
{
    /// <summary>
    /// USER_INFO_0 (NetUserEnum level 0).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct USER_INFO_0
    {
        public string usri0_name;
    }

    /// <summary>
    /// USER_INFO_3 (NetUserEnum level 3). Every field is declared so that the marshalled size
    /// steps from one entry of the native buffer to the next.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct USER_INFO_3
    {
        public string usri3_name;
        public string usri3_password;
        public uint usri3_password_age;
        public uint usri3_priv;
        public string usri3_home_dir;
        public string usri3_comment;
        public uint usri3_flags;
        public string usri3_script_path;
        public uint usri3_auth_flags;
        public string usri3_full_name;
        public string usri3_usr_comment;
        public string usri3_parms;
        public string usri3_workstations;
        public uint usri3_last_logon;
        public uint usri3_last_logoff;
        public uint usri3_acct_expires;
        public uint usri3_max_storage;
        public uint usri3_units_per_week;
        public IntPtr usri3_logon_hours;
        public uint usri3_bad_pw_count;
        public uint usri3_num_logons;
        public string usri3_logon_server;
        public uint usri3_country_code;
        public uint usri3_code_page;
        public int usri3_user_id;
        public int usri3_primary_group_id;
        public string usri3_profile;
        public string usri3_home_dir_drive;
        public uint usri3_password_expired;
    }

    /// <summary>
    /// LOCALGROUP_MEMBERS_INFO_2 (NetLocalGroupGetMembers level 2).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct LOCALGROUP_MEMBERS_INFO_2
    {
        public IntPtr Sid;
        public SidNameUse SidUsage;
        public string DomainAndName;
    }

    internal static class NativeMethods
    {
        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        internal extern static int NetLocalGroupGetMembers(string serverName, string localGroupName, uint level, out IntPtr bufptr, uint prefMaxLen, out uint entriesRead, out uint totalEntries, ref IntPtr resumeHandle);

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        internal extern static int NetUserEnum(string serverName, uint level, uint filter, out IntPtr bufptr, uint prefMaxLen, out uint entriesRead, out uint totalEntries, ref IntPtr resumeHandle);

        [DllImport("netapi32.dll")]
        internal extern static int NetApiBufferFree(IntPtr buffer);
    }
}
