/*
 * Distinguishes sending as another mailbox from sending on its behalf.
 */
using System;

namespace Ellavan.ADA.Powershell.Helper.MailboxAuditLog
{
    [Serializable]
    public enum MailSendType
    {
        NotDefined = 0,

        SendAs = 1,

        SendOnBehalf = 2,
    }
}
