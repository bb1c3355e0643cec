/*
 * Lists Exchange recipient type details as bit flags in a 64-bit enum, one bit per named type, so
 * values can be combined and tested with bitwise operations. The member names also serve as string
 * keys, as in the membership resolver's command table.
 */
namespace Ellavan.ADA.ExchangeServer
{
    /// <summary>
    /// Contains value of RecipientTypeDetails attribute of Microsoft.Exchange.Management.ObjectModel.RecipientTypeDetails
    /// </summary>
    [System.Flags]
    public enum RecipientTypeDetails : long
    {
        None = 0L,
        UserMailbox = 1L,
        LinkedMailbox = 2L,
        SharedMailbox = 4L,
        LegacyMailbox = 8L,
        RoomMailbox = 16L,
        EquipmentMailbox = 32L,
        MailContact = 64L,
        MailUser = 128L,
        MailUniversalDistributionGroup = 256L,
        MailNonUniversalGroup = 512L,
        MailUniversalSecurityGroup = 1024L,
        DynamicDistributionGroup = 2048L,
        PublicFolder = 4096L,
        SystemAttendantMailbox = 8192L,
        SystemMailbox = 16384L,
        MailForestContact = 32768L,
        User = 65536L,
        Contact = 131072L,
        UniversalDistributionGroup = 262144L,
        UniversalSecurityGroup = 524288L,
        NonUniversalGroup = 1048576L,
        DisabledUser = 2097152L,
        MicrosoftExchange = 4194304L,
        ArbitrationMailbox = 8388608L,
        MailboxPlan = 16777216L,
        LinkedUser = 33554432L,
        /// <summary>
        /// Bits 26 and 27 (67108864 and 134217728) have no named member; RoomList jumps from
        /// LinkedUser's 2^25 to 2^28.
        /// </summary>
        RoomList = 268435456L,
        DiscoveryMailbox = 536870912L,
        RoleGroup = 1073741824L,
        /// <summary>
        /// From here on, values exceed int.MaxValue (2147483648 is 2^31), which is why the
        /// underlying type is long.
        /// </summary>
        RemoteUserMailbox = 2147483648L,
        Computer = 4294967296L,
        RemoteRoomMailbox = 8589934592L,
        RemoteEquipmentMailbox = 17179869184L,
        RemoteSharedMailbox = 34359738368L,
        PublicFolderMailbox = 68719476736L,
        TeamMailbox = 137438953472L,
        RemoteTeamMailbox = 274877906944L,
        MonitoringMailbox = 549755813888L,
        GroupMailbox = 1099511627776L,
        LinkedRoomMailbox = 2199023255552L,
        AuditLogMailbox = 4398046511104L,
        RemoteGroupMailbox = 8796093022208L,
        SchedulingMailbox = 17592186044416L,
        GuestMailUser = 35184372088832L,
        AuxAuditLogMailbox = 70368744177664L,
        SupervisoryReviewPolicyMailbox = 140737488355328L,
        ExchangeSecurityGroup = 281474976710656L,
        /// <summary>
        /// Equals 2^49 − 1, with every bit from 0 through 48 set. It therefore covers every named
        /// flag up to ExchangeSecurityGroup (2^48), and also the two unnamed bits.
        /// </summary>
        AllUniqueRecipientTypes = 562949953421311L
    }
}
