/*
 * Bundles the stores used when writing a snapshot: a transactional writer for security principals,
 * one for recipient permissions, and two string-keyed mailbox maps. Each getter returns the
 * instance given to the constructor, unchanged, and the class does not dispose or replace any of
 * them.
 */
using Ellavan.ADA.ExchangeServer;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;


sealed class SnapshotStores
{
    public SnapshotStores(ICollectionReader<PSMailbox> mailboxReader,
                        ITransactionalWriter<PSSecurityPrincipal> principalsWriter, 
                        ITransactionalWriter<PSRecipientPermission> permissionWriter,
                        IDataMap<string, PSMailbox> mailboxMap,
                        IDataMap<string, PSMailbox> mailboxAliasMap)
    {
        // Only the two writers and the two maps are stored in fields.
        this.mailboxPrincipalsWriter = principalsWriter;
        this.permissionWriter = permissionWriter;
        this.mailboxMap = mailboxMap;
        this.mailboxAliasMap = mailboxAliasMap;
    }


    /// <summary>
    /// Callers all receive the same writer instance, so anything one caller writes or commits goes
    /// into the store the others use.
    /// </summary>
    public ITransactionalWriter<PSSecurityPrincipal> GetSecurityPrincipalWriter()
    {
        return this.mailboxPrincipalsWriter;
    }

    public ITransactionalWriter<PSRecipientPermission> GetRecipientPermissionWriter()
    {
        return this.permissionWriter;
    }

    /// <summary>
    /// The two maps are separate instances and are returned separately, so a lookup in one does not
    /// search the other.
    /// </summary>
    public IDataMap<string, PSMailbox> GetMailboxMap()
    {
        return this.mailboxMap;
    }

    public IDataMap<string, PSMailbox> GetMailboxAliasMap()
    {
        return this.mailboxAliasMap;
    }


    private readonly ITransactionalWriter<PSSecurityPrincipal> mailboxPrincipalsWriter;
    private readonly ITransactionalWriter<PSRecipientPermission> permissionWriter;
    private readonly IDataMap<string, PSMailbox> mailboxMap;
    private readonly IDataMap<string, PSMailbox> mailboxAliasMap;
}
