/*
 * Answers mailbox lookups against a stored mailbox snapshot. The constructor opens several keyed
 * maps from the same snapshot path, each indexed by a different key (Exchange id, UPN, name, SID
 * and two other id kinds). The single-result finders take the first record a map holds for a key.
 * They wrap that record as a Mailbox together with the recipient permissions the companion
 * snapshot returns for the record's identity. The batch methods stream raw records lazily across
 * many keys, and the Contains methods only test whether a key has entries. Enumeration reads the
 * snapshot path through a separate enumerator rather than through the maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.ExchangeServer;
using Ellavan.Common.Services;

namespace Ellavan.O365.MailboxPermissions.Snapshot;

public class MailboxSnapshot : Snapshot<Mailbox>, IMailboxSnapshot
{
    private readonly IDataMap<string, PSMailbox> distinguishedNameMap;
    private readonly IDataMap<Guid, PSMailbox> exchangeIdMap;
    private readonly IDataMap<Guid, PSMailbox> externalIdMap;
    private readonly IDataMap<Guid, PSMailbox> externalObjectIdMap;
    private readonly string mailboxSnapshotPath;
    private readonly IDataMap<string, PSMailbox> nameMap;
    private readonly IDataMap<string, PSMailbox> sidMap;
    private readonly IRecipientPermissionsSnapshot snapshot;
    private readonly IDataMap<string, PSMailbox> userPrincipalNameMap;

    /// <summary>
    /// Every map is opened from the same path, so all lookups describe one snapshot; the
    /// permissions snapshot is only read when a Mailbox is built.
    /// </summary>
    public MailboxSnapshot(string mailboxSnapshotPath, IRecipientPermissionsSnapshot snapshot)
    {
        this.mailboxSnapshotPath = mailboxSnapshotPath;
        exchangeIdMap = MailboxStorageFactory.GetExchangeIdMap(mailboxSnapshotPath);
        userPrincipalNameMap = MailboxStorageFactory.GetUpnMap(mailboxSnapshotPath);
        nameMap = MailboxStorageFactory.GetNameMap(mailboxSnapshotPath);
        distinguishedNameMap = MailboxStorageFactory.GetDispNameMap(mailboxSnapshotPath);
        sidMap = MailboxStorageFactory.GetSidMap(mailboxSnapshotPath);
        externalObjectIdMap = MailboxStorageFactory.GetExternalIdMap(mailboxSnapshotPath);
        externalIdMap = MailboxStorageFactory.GetCommonIdMap(mailboxSnapshotPath);
        this.snapshot = snapshot;
    }

    /// <summary>
    /// Yields every record for each key in turn, and keys with no entry are skipped silently, so
    /// the result cannot show which keys missed. A repeated key yields its records again. As an
    /// iterator, nothing is read until the caller enumerates.
    /// </summary>
    private static IEnumerable<PSMailbox> GetAllByEntries<Tkey>(IEnumerable<Tkey> keys, IDataMap<Tkey, PSMailbox> map)
    {
        foreach (var key in keys)
        {
            if (map.TryGetData(key, out var mailboxes))
            {
                foreach (var mailbox in mailboxes)
                {
                    yield return mailbox;
                }
            }
        }
    }

    #region IMailboxSnapshot Members

    /// <summary>
    /// Returns null when the key is absent or when the map hands back a null or empty sequence;
    /// otherwise only the first record is used.
    /// </summary>
    private Mailbox FindByGuidExchangeGuid(Guid identity)
    {
        if (exchangeIdMap.TryGetData(identity, out var mailboxes))
        {
            var mailbox = mailboxes?.FirstOrDefault();
            if (mailbox != null)
            {
                // Permissions are fetched by the record's own Identity, not by the Guid used for
                // the lookup.
                return new Mailbox(mailbox, snapshot.FindAllByIdentity(mailbox.Identity));
            }
        }
        return null;
    }

    private Mailbox FindByExternalGuid(Guid identity)
    {
        if (externalObjectIdMap.TryGetData(identity, out var mailboxes))
        {
            var mailbox = mailboxes?.FirstOrDefault();
            if (mailbox != null)
            {
                return new Mailbox(mailbox, snapshot.FindAllByIdentity(mailbox.Identity));
            }
        }
        return null;
    }

    private Mailbox FindByExchangeGuid(Guid identity)
    {
        if (externalIdMap.TryGetData(identity, out var mailboxes))
        {
            var mailbox = mailboxes?.FirstOrDefault();
            if (mailbox != null)
            {
                return new Mailbox(mailbox, snapshot.FindAllByIdentity(mailbox.Identity));
            }
        }
        return null;
    }

    public Mailbox FindByObjectId(Guid identity)
    {
        // Tries three maps in order and returns the first non-null match. For example, a Guid
        // missing from the Exchange-id map but present in the external object id map is resolved
        // by the second call, and the third map is never read.
        return FindByGuidExchangeGuid(identity) ?? FindByExternalGuid(identity) ?? FindByExchangeGuid(identity);
    }

    public Mailbox FindByUserPrincipalName(string upn)
    {
        if (userPrincipalNameMap.TryGetData(upn, out var mailboxes))
        {
            var mailbox = mailboxes?.FirstOrDefault();
            if (mailbox != null)
            {
                return new Mailbox(mailbox, snapshot.FindAllByIdentity(mailbox.Identity));
            }
        }
        return null;
    }

    public override Mailbox FindByIdentity(string identity)
    {
        if (nameMap.TryGetData(identity, out var mailboxes))
        {
            var mailbox = mailboxes?.FirstOrDefault();
            if (mailbox != null)
            {
                return new Mailbox(mailbox, snapshot.FindAllByIdentity(mailbox.Identity));
            }
        }
        return null;
    }

    public Mailbox FindBySid(string sid)
    {
        if (sidMap.TryGetData(sid, out var mailboxes))
        {
            var mailbox = mailboxes?.FirstOrDefault();
            if (mailbox != null)
            {
                return new Mailbox(mailbox, snapshot.FindAllByIdentity(mailbox.Identity));
            }
        }
        return null;
    }

    /// <summary>
    /// Unlike the FindBy methods, this returns every raw record for the key, unwrapped and without
    /// permissions.
    /// </summary>
    public bool TryGetAllByIdentity(string identity, out IEnumerable<PSMailbox> mailboxes)
    {
        return nameMap.TryGetData(identity, out mailboxes);
    }

    public bool TryGetAllBySid(string sid, out IEnumerable<PSMailbox> mailboxes)
    {
        return sidMap.TryGetData(sid, out mailboxes);
    }

    public bool TryGetAllByUpn(string upn, out IEnumerable<PSMailbox> mailboxes)
    {
        return userPrincipalNameMap.TryGetData(upn, out mailboxes);
    }

    /// <summary>
    /// Despite the name, this returns no flag: unknown UPNs just contribute nothing, and an empty
    /// result means none matched.
    /// </summary>
    public IEnumerable<PSMailbox> TryGetAllByUpns(IEnumerable<string> upns)
    {
        return GetAllByEntries(upns, userPrincipalNameMap);
    }

    public IEnumerable<PSMailbox> TryGetAllByName(IEnumerable<string> names)
    {
        return GetAllByEntries(names, nameMap);
    }

    public IEnumerable<PSMailbox> TryGetAllByExternalId(IEnumerable<Guid> ids)
    {
        return GetAllByEntries(ids, externalObjectIdMap);
    }

    /// <summary>
    /// Checks the count of entries for the key instead of fetching records, so no Mailbox or
    /// permission lookup is built.
    /// </summary>
    public bool ContainsExchangeId(Guid identity)
    {
        return exchangeIdMap.ItemsCount(identity) > 0;
    }

    public bool ContainsExternalId(Guid identity)
    {
        return externalObjectIdMap.ItemsCount(identity) > 0;
    }

    public override bool Contains(string identity)
    {
        return nameMap.ItemsCount(identity) > 0;
    }

    public bool ContainsDispName(string name)
    {
        return distinguishedNameMap.ItemsCount(name) > 0;
    }

    public bool ContainsSid(string sid)
    {
        return sidMap.ItemsCount(sid) > 0;
    }

    public bool ContainsUpn(string upn)
    {
        return userPrincipalNameMap.ItemsCount(upn) > 0;
    }

    #endregion

    #region IDisposable Members

    /// <summary>
    /// Each map is cast to IDisposable, and the call is skipped for any map whose type does not
    /// implement it.
    /// </summary>
    public void Dispose()
    {
        (exchangeIdMap as IDisposable)?.Dispose();
        (externalObjectIdMap as IDisposable)?.Dispose();
        (userPrincipalNameMap as IDisposable)?.Dispose();
        (nameMap as IDisposable)?.Dispose();
        (distinguishedNameMap as IDisposable)?.Dispose();
    }

    #endregion

    #region Snapshot<Mailbox> Members

    /// <summary>
    /// Each call returns a new enumerator built from the path and the permissions snapshot, so
    /// separate enumerations do not share position.
    /// </summary>
    public override IEnumerator<Mailbox> GetEnumerator()
    {
        return new MailboxEnumerator(mailboxSnapshotPath, snapshot);
    }

    #endregion
}
