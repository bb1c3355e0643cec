namespace Ellavan.ADA.ExchangeServer.MailboxAuditLog
{
    /// <summary>
    /// Extensions of the mailbox audit repository files, without the dot.
    /// </summary>
    public static class MailboxAuditLogConsts
    {
        public const string DataFileExt = "data";

        public const string StatFileExt = "stat";
    }
}
