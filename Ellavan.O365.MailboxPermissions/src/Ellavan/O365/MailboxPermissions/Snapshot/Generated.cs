/*
 * Declares the lookup and append contracts for a set of snapshot collections, plus
 * IExchangeOnlineSnapshot, which exposes one of each as a property. Each collection interface is
 * enumerable over its item type and adds keyed Contains and Find lookups, along with Append,
 * TryAppend and AppendRange to fill it. The keys vary by type and include identity strings, Guids,
 * SIDs, user principal names and display names. Implementations such as UnifiedGroupSnapshot
 * combine several of these interfaces, querying one collection to resolve ids found in another.
 */
namespace Ellavan.O365.MailboxPermissions.Snapshot
{
    using System.Collections.Generic;
    using Ellavan.Auditing.Services.Database;
    using Ellavan.Common.Services;
    using Ellavan.Common.Services.FileSystem;
    
    /// <summary>
    /// Groups the eleven snapshot collections so callers can reach any of them from a single
    /// object.
    /// </summary>
    public interface IExchangeOnlineSnapshot
    {
        IMailboxSnapshot Mailboxes { get; }

        /// <summary>
        /// GroupObjects has the same type as Mailboxes, so the compiler cannot catch the two being
        /// swapped. UnifiedGroupSnapshot also takes two IMailboxSnapshot arguments, and their order
        /// decides which one is searched for groups and which for member ids.
        /// </summary>
        IMailboxSnapshot GroupObjects { get; }

        ISubjectSnapshot GroupSubjects { get; }

        /// <summary>
        /// UnifiedGroups yields UnifiedGroup objects that pair a mailbox with its group.
        /// UnifiedGroupMembership holds the raw Office365Group records that UnifiedGroupSnapshot
        /// reads members and owners from.
        /// </summary>
        IUnifiedGroupSnapshot UnifiedGroups { get; }

        IUnifiedGroupMembershipSnapshot UnifiedGroupMembership { get; }

        ISecurityPrincipalSnapshot SecurityPrincipals { get; }

        IMembershipSnapshot MembershipSnapshot { get; }

        IRecipientSnapshot Recipients { get; }

        IUnmappedPrincipalsSnapshot UnmappedPrincipals { get; }

        IMailFolderSnapshot MailFolders { get; }

        IRecipientPermissionsSnapshot RecipientPermissions { get; }
    }
    
    public interface IMailFolderSnapshot : IEnumerable<MailFolder>
    {
        bool Contains(System.Guid identity);

        bool Contains(string identity);

        void Append(MailFolder item);

        MailFolder FindByIdentity(System.Guid identity);

        MailFolder FindByIdentity(string identity);

        void AppendRange(System.Collections.Generic.IEnumerable<MailFolder> items);

        bool TryAppend(MailFolder item);
    }
    
    /// <summary>
    /// Mailbox lookups. UnifiedGroupSnapshot calls FindByObjectId with directory object ids and
    /// treats a null result as not found.
    /// </summary>
    public interface IMailboxSnapshot : IEnumerable<Mailbox>
    {
        Mailbox FindByObjectId(System.Guid identity);

        Mailbox FindByUserPrincipalName(string upn);

        Mailbox FindByIdentity(string identity);

        Mailbox FindBySid(string sid);

        /// <summary>
        /// The single-key TryGetAll methods return a bool alongside an out sequence. The variants
        /// below that take many keys return only a sequence, despite the Try prefix.
        /// </summary>
        bool TryGetAllByIdentity(string identity, out System.Collections.Generic.IEnumerable<Ellavan.ADA.ExchangeServer.PSMailbox> mailboxes);

        bool TryGetAllBySid(string sid, out System.Collections.Generic.IEnumerable<Ellavan.ADA.ExchangeServer.PSMailbox> mailboxes);

        bool TryGetAllByUpn(string upn, out System.Collections.Generic.IEnumerable<Ellavan.ADA.ExchangeServer.PSMailbox> mailboxes);

        System.Collections.Generic.IEnumerable<Ellavan.ADA.ExchangeServer.PSMailbox> TryGetAllByUpns(System.Collections.Generic.IEnumerable<string> upns);

        System.Collections.Generic.IEnumerable<Ellavan.ADA.ExchangeServer.PSMailbox> TryGetAllByName(System.Collections.Generic.IEnumerable<string> names);

        System.Collections.Generic.IEnumerable<Ellavan.ADA.ExchangeServer.PSMailbox> TryGetAllByExternalId(System.Collections.Generic.IEnumerable<System.Guid> ids);

        /// <summary>
        /// ContainsExchangeId and ContainsExternalId take the same Guid type but check different
        /// ids. UnifiedGroupSnapshot forwards each of its own methods to the one with the same name
        /// here.
        /// </summary>
        bool ContainsExchangeId(System.Guid identity);

        bool ContainsExternalId(System.Guid identity);

        bool Contains(string identity);

        bool ContainsDispName(string name);

        bool ContainsSid(string sid);

        bool ContainsUpn(string upn);

        void Append(Mailbox item);

        void AppendRange(System.Collections.Generic.IEnumerable<Mailbox> items);

        bool TryAppend(Mailbox item);
    }
    
    /// <summary>
    /// Security group lookups by Guid, by identity string, or by an Active Directory Group value
    /// passed to Find.
    /// </summary>
    public interface IMembershipSnapshot : IEnumerable<SecurityGroup>
    {
        bool Contains(System.Guid identity);

        bool Contains(string identity);

        void Append(SecurityGroup item);

        bool TryAppend(SecurityGroup item);

        SecurityGroup FindByGuid(System.Guid identity);

        SecurityGroup Find(Ellavan.ADA.ActiveDirectory.Services.Group group);

        SecurityGroup FindByIdentity(string identity);

        void AppendRange(System.Collections.Generic.IEnumerable<SecurityGroup> items);
    }
    
    /// <summary>
    /// FindAllByIdentity returns a sequence, and its second overload takes many identities at once,
    /// while FindByIdentity returns a single item.
    /// </summary>
    public interface IRecipientPermissionsSnapshot : IEnumerable<Ellavan.ADA.ExchangeServer.PSRecipientPermission>
    {
        void Append(Ellavan.ADA.ExchangeServer.PSRecipientPermission item);

        bool TryAppend(Ellavan.ADA.ExchangeServer.PSRecipientPermission item);

        System.Collections.Generic.IEnumerable<Ellavan.ADA.ExchangeServer.PSRecipientPermission> FindAllByIdentity(string identity);

        System.Collections.Generic.IEnumerable<Ellavan.ADA.ExchangeServer.PSRecipientPermission> FindAllByIdentity(System.Collections.Generic.IEnumerable<string> identities);

        Ellavan.ADA.ExchangeServer.PSRecipientPermission FindByIdentity(string identity);

        bool Contains(string identity);

        void AppendRange(System.Collections.Generic.IEnumerable<Ellavan.ADA.ExchangeServer.PSRecipientPermission> items);
    }
    
    /// <summary>
    /// Recipients can be found by SecurityIdentifier, identity string, Exchange object Guid or user
    /// principal name. The Guid overload of Contains takes an Exchange object id.
    /// </summary>
    public interface IRecipientSnapshot : IEnumerable<Ellavan.ADA.ExchangeServer.PSRecipient>
    {
        bool ContainsSecurityIdentifier(System.Security.Principal.SecurityIdentifier identity);

        bool Contains(string identity);

        bool Contains(System.Guid exchObjectId);

        bool ContainsUpn(string upn);

        void Append(Ellavan.ADA.ExchangeServer.PSRecipient item);

        Ellavan.ADA.ExchangeServer.PSRecipient FindBySecurityIdentifier(System.Security.Principal.SecurityIdentifier identity);

        Ellavan.ADA.ExchangeServer.PSRecipient FindByIdentity(string identity);

        Ellavan.ADA.ExchangeServer.PSRecipient FindByExchangeObjectId(System.Guid guid);

        Ellavan.ADA.ExchangeServer.PSRecipient FindByUserPrincipalName(string upn);

        void AppendRange(System.Collections.Generic.IEnumerable<Ellavan.ADA.ExchangeServer.PSRecipient> items);

        bool TryAppend(Ellavan.ADA.ExchangeServer.PSRecipient item);
    }
    
    public interface ISecurityPrincipalSnapshot : IEnumerable<Ellavan.ADA.ExchangeServer.PSSecurityPrincipal>
    {
        void Append(Ellavan.ADA.ExchangeServer.PSSecurityPrincipal item);

        bool TryAppend(Ellavan.ADA.ExchangeServer.PSSecurityPrincipal item);

        /// <summary>
        /// Both update methods take two Guids, but in opposite order. Calling one with the other's
        /// argument order still compiles and passes the ids swapped.
        /// </summary>
        void UpdateExternalByExchangeId(System.Guid externalId, System.Guid exchangeId);

        void UpdateExchangeByExternalId(System.Guid exchangeId, System.Guid externalId);

        /// <summary>
        /// FindBySecurityIdentifier and FindByIdentity return the item directly, while the other
        /// lookups return a bool with an out result. FindByObjectId uses that bool form despite its
        /// name.
        /// </summary>
        Ellavan.ADA.ExchangeServer.PSSecurityPrincipal FindBySecurityIdentifier(System.Security.Principal.SecurityIdentifier sid);

        bool FindByObjectId(System.Guid guid, out Ellavan.ADA.ExchangeServer.PSSecurityPrincipal res);

        bool TryFindByExchangeObjectId(System.Guid guid, out Ellavan.ADA.ExchangeServer.PSSecurityPrincipal res);

        /// <summary>
        /// UnifiedGroupSnapshot calls TryFindByExternalObjectId to turn a directory member id into
        /// the principal's ExchangeObjectId when no mailbox matched.
        /// </summary>
        bool TryFindByExternalObjectId(System.Guid guid, out Ellavan.ADA.ExchangeServer.PSSecurityPrincipal res);

        Ellavan.ADA.ExchangeServer.PSSecurityPrincipal FindByIdentity(string identity);

        bool TryFindByUserFriendlyName(string userName, out Ellavan.ADA.ExchangeServer.PSSecurityPrincipal res);

        bool TryFindByUserPrincipalName(string userName, out Ellavan.ADA.ExchangeServer.PSSecurityPrincipal res);

        bool Contains(string identity);

        /// <summary>
        /// ContainsByExternalId and ContainsByExchangeId each accept the id either as a string or
        /// as a Guid.
        /// </summary>
        bool ContainsByExternalId(string id);

        bool ContainsByExternalId(System.Guid id);

        bool ContainsByExchangeId(string id);

        bool ContainsByExchangeId(System.Guid id);

        bool ContainsSecurityIdentifier(System.Security.Principal.SecurityIdentifier sid);

        void AppendRange(System.Collections.Generic.IEnumerable<Ellavan.ADA.ExchangeServer.PSSecurityPrincipal> items);
    }
    
    /// <summary>
    /// Subject lookups mostly use the bool-and-out TryGetFirst form; only FindByIdentity returns a
    /// Subject directly.
    /// </summary>
    public interface ISubjectSnapshot : IEnumerable<Subject>
    {
        void Append(Subject item);

        bool TryGetFirstBySid(string sid, out Subject subj);

        bool TryGetFirstByExchangeObjectId(System.Guid guid, out Subject subj);

        Subject FindByIdentity(string identity);

        bool TryGetFirstByUserFriendlyName(string userName, out Subject res);

        bool TryGetFirstByUserPrincipalName(string userName, out Subject res);

        bool Contains(string identity);

        void AppendRange(System.Collections.Generic.IEnumerable<Subject> items);

        bool TryAppend(Subject item);
    }
    
    /// <summary>
    /// Raw Office365Group records. UnifiedGroupMembershipSnapshot looks them up through an
    /// OBJECT_ID index keyed by the Guid's string form.
    /// </summary>
    public interface IUnifiedGroupMembershipSnapshot : IEnumerable<Ellavan.O365.AzureAd.MsGraph.Office365Group>
    {
        bool FindByIdentity(System.Guid identity, out Ellavan.O365.AzureAd.MsGraph.Office365Group group);

        Ellavan.O365.AzureAd.MsGraph.Office365Group FindByIdentity(string identity);

        bool Contains(System.Guid identity);

        bool Contains(string identity);

        void Append(Ellavan.O365.AzureAd.MsGraph.Office365Group item);

        void AppendRange(System.Collections.Generic.IEnumerable<Ellavan.O365.AzureAd.MsGraph.Office365Group> items);

        bool TryAppend(Ellavan.O365.AzureAd.MsGraph.Office365Group item);
    }
    
    /// <summary>
    /// In UnifiedGroupSnapshot, every Contains method here answers from the group mailbox snapshot,
    /// not from membership data.
    /// </summary>
    public interface IUnifiedGroupSnapshot : IEnumerable<UnifiedGroup>
    {
        bool ContainsExchangeId(System.Guid identity);

        bool ContainsExternalId(System.Guid identity);

        bool Contains(string identity);

        bool ContainsDispName(string name);

        bool ContainsSid(string sid);

        void Append(UnifiedGroup item);

        UnifiedGroup FindBySid(string sid);

        UnifiedGroup FindByIdentity(System.Guid identity);

        UnifiedGroup FindByIdentity(string identity);

        void AppendRange(System.Collections.Generic.IEnumerable<UnifiedGroup> items);

        bool TryAppend(UnifiedGroup item);
    }
    
    /// <summary>
    /// In UnmappedPrincipalsSnapshot, every lookup, including ContainsById, goes through the unique
    /// name index.
    /// </summary>
    public interface IUnmappedPrincipalsSnapshot : IEnumerable<NotResolvedObject>
    {
        bool Contains(string identity);

        bool ContainsById(System.Guid id);

        void Append(NotResolvedObject item);

        bool TryAppend(NotResolvedObject item);

        NotResolvedObject FindByIdentity(string identity);

        void AppendRange(System.Collections.Generic.IEnumerable<NotResolvedObject> items);
    }
}
