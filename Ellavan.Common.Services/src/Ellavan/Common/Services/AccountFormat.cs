namespace Ellavan.Common.Services
{
    public enum AccountFormat
    {
        /// <summary>
        /// Unknown is the default value (0) of an uninitialized field.
        /// </summary>
        Unknown,
        NTAccount,
        UserPrincipleName,
        /// <summary>
        /// The names 011 gives the formats Account parses: DOMAIN\user (the SAM-compatible,
        /// down-level logon name) and user@domain.
        /// </summary>
        NT = NTAccount,
        netbios = NTAccount,
        Sam = NTAccount,
        DownLevelLogon = NTAccount,
        Down_Level_Logon_Name = NTAccount,
        Upn = UserPrincipleName
    }
}
