/*
 * Assigns internal integer ids to principals that arrive either as numeric principal ids or as
 * string ids within a site collection. On disposal it links the two kinds and reports the ones it
 * could not link. Each GenerateId overload takes the lock policy and returns the same internal id
 * for a repeated key, drawing new ids from the shared IIdGenerator. Numeric ids and MPrincipal
 * objects share one dictionary and differ only in the attached state they record, while string ids
 * live in a per-site-collection dictionary. Dispose must run after all ids are generated: it
 * matches unattached entries, emits a TransitPrincipal for each match, then sends fake Principal
 * records for every entry still unattached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.Spa.Sit.Collect.PrincipalProcessor;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.IdGenerator;
using Ellavan.Spa.Common.Provider;
using Enums = Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.IdGenerator
{
    /// <summary>
    /// Implements three generator interfaces over one set of dictionaries, so ids from every
    /// overload come from a single sequence and can be linked to each other on Dispose.
    /// </summary>
    internal class PrincipalIdGenerator : IContextIdGenerator<long>, IContextIdGeneratorPerSiteCollection<string>, IContextIdGenerator<MPrincipal>, IDisposable
    {
        private readonly ILockPolicy _lockPolicy;
        private readonly IIdGenerator _idGenerator;
        private readonly IProvider<IConsumer<Principal>> _principalConsumerProvider;
        private readonly IProvider<IConsumer<TransitPrincipal>> _transitPrincipalConsumerProvider;
        /// <summary>
        /// Maps a numeric principal id to its internal id and attached state; both the long and the
        /// MPrincipal overloads fill it through AddToAll.
        /// </summary>
        private readonly Dictionary<long, InternalPrincipalAttachedState> _internalPrincipalByPrincipalDict;
        /// <summary>
        /// Maps a site collection id to its string-keyed entries. Each inner dictionary is created
        /// with InvariantCultureIgnoreCase, so ids that differ only in case share one internal id.
        /// </summary>
        private readonly Dictionary<int, Dictionary<string, InternalPrincipalAttachedState>> _internalPrincipalBySiteCollectionIdDict;
        private readonly SiteCollectionPrincipalsConsumer _siteCollectionPrincipalsConsumer;

        /// <summary>
        /// Every dependency is required; a null argument throws ArgumentNullException before any
        /// state is created.
        /// </summary>
        public PrincipalIdGenerator(IIdGenerator internalIdGenerator,
            IProvider<IConsumer<Principal>> principalConsumerProvider,
            IProvider<IConsumer<TransitPrincipal>> transitPrincipalConsumerProvider,
            SiteCollectionPrincipalsConsumer siteCollectionPrincipalsConsumer,
            ILockPolicy lockPolicy)
        {
            _idGenerator = internalIdGenerator ?? throw new ArgumentNullException(nameof(internalIdGenerator));
            _principalConsumerProvider = principalConsumerProvider ??
                                         throw new ArgumentNullException(nameof(principalConsumerProvider));
            _transitPrincipalConsumerProvider = transitPrincipalConsumerProvider ??
                                                throw new ArgumentNullException(nameof(transitPrincipalConsumerProvider));
            _siteCollectionPrincipalsConsumer = siteCollectionPrincipalsConsumer ?? throw new ArgumentNullException(nameof(siteCollectionPrincipalsConsumer));
            _lockPolicy = lockPolicy ?? throw new ArgumentNullException(nameof(lockPolicy));
            _internalPrincipalByPrincipalDict = new Dictionary<long, InternalPrincipalAttachedState>();
            _internalPrincipalBySiteCollectionIdDict = new Dictionary<int, Dictionary<string, InternalPrincipalAttachedState>>();
        }

        /// <summary>
        /// Value returned by the principal-to-site-collection lookup that the guest pass skips.
        /// </summary>
        private static int DEFAULT_SITE_COLLECTION_ID = Int32.MinValue;
        /// <summary>
        /// A numeric id on its own is recorded as NotAttached. If the same id later arrives as an
        /// MPrincipal, its entry is upgraded and keeps its internal id.
        /// </summary>
        public int GenerateId(long principalId)
        {
            using (new AutoLock(_lockPolicy))
            {
                return AddToAll(principalId, AttachedState.NotAttached);
            }
        }

        public int GenerateId(int siteCollectionId, string id)
        {

            using (new AutoLock(_lockPolicy))
            {
                //it's a site collection Principal
                InternalPrincipalAttachedState stateItem;
                if (_internalPrincipalBySiteCollectionIdDict.ContainsKey(siteCollectionId))
                {
                    var emailInternalPrincipalIdDict = _internalPrincipalBySiteCollectionIdDict[siteCollectionId];
                    if (!emailInternalPrincipalIdDict.TryGetValue(id, out stateItem))
                    {
                        stateItem = new InternalPrincipalAttachedState(_idGenerator.GenerateId(), AttachedState.NotAttached);
                        emailInternalPrincipalIdDict[id] = stateItem;
                    }
                }
                else
                {
                    stateItem = new InternalPrincipalAttachedState(_idGenerator.GenerateId(), AttachedState.NotAttached);
                    _internalPrincipalBySiteCollectionIdDict.Add(siteCollectionId, new Dictionary<string, InternalPrincipalAttachedState>(StringComparer.InvariantCultureIgnoreCase)
                    {
                        { id, stateItem }
                    });
                }
                return stateItem.InternalPrincipalId;
            }
        }
        /// <summary>
        /// Records the principal as Attached, or upgrades an existing NotAttached entry for the
        /// same id.
        /// </summary>
        public int GenerateId(MPrincipal principal)
        {
            using (new AutoLock(_lockPolicy))
            {
                return AddToAll(principal.Id, AttachedState.Attached);
            }
        }

        /// <summary>
        /// The order matters: both resolve passes mark matched site-collection entries Attached, so
        /// SendAllPrincipalState, which runs last, leaves them out of the fake principals it sends.
        /// </summary>
        public void Dispose()
        {
            ResolveSiteCollectionPrincipals();
            ResolveSiteCollectionGuestPrincipals();
            SendAllPrincipalState();
        }

        private void ResolveSiteCollectionPrincipals()
        {
            foreach (var internalPrincipalAttachedStateByMail in _internalPrincipalBySiteCollectionIdDict)
            {
                // The unattached entries are copied into a set first, so the loop below can
                // replace inner-dictionary entries without enumerating that dictionary at the same
                // time.
                var notAttachedState = internalPrincipalAttachedStateByMail.Value.Where(x => x.Value.State == AttachedState.NotAttached).ToHashSet();
                if (notAttachedState.Any())
                {
                    // The member list is fetched once per site collection, and only for
                    // collections that still have unattached entries.
                    var groupMembers = _siteCollectionPrincipalsConsumer.Get(internalPrincipalAttachedStateByMail.Key);
                    foreach (var notAttachItem in notAttachedState)
                    {
                        var principal = groupMembers.FirstOrDefault(x =>
                            string.Equals(x.Email, notAttachItem.Key, StringComparison.InvariantCultureIgnoreCase));
                        // A match needs a member whose email equals the key, ignoring case, and
                        // that member's Id must already have an entry in the numeric dictionary,
                        // in either state.
                        if (principal != null && _internalPrincipalByPrincipalDict.TryGetValue(principal.Id, out var principalState))
                        {
                            var principalId = principalState.InternalPrincipalId;
                            // TransitPrincipal receives the string-keyed id first and the numeric
                            // principal's id second; the guest pass below uses the same order.
                            var genId = notAttachItem.Value.InternalPrincipalId;
                            //send
                            _transitPrincipalConsumerProvider.Get().Put(new TransitPrincipal(genId, principalId));
                            // The entry is replaced rather than edited, keeping genId but
                            // switching to Attached.
                            _internalPrincipalBySiteCollectionIdDict[internalPrincipalAttachedStateByMail.Key][notAttachItem.Key] = new InternalPrincipalAttachedState(genId, AttachedState.Attached);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles numeric principals that are still NotAttached: their site collection is looked
        /// up, and they are matched by Id to that collection's members and then by email to its
        /// string-keyed entries.
        /// </summary>
        private void ResolveSiteCollectionGuestPrincipals()
        {
            var notAttachedPrincipalState = _internalPrincipalByPrincipalDict
                .Where(x => x.Value.State == AttachedState.NotAttached);

            foreach (var notAttached in notAttachedPrincipalState.ToHashSet())
            {
                // This overload of Get takes the numeric principal id and returns a site
                // collection id.
                int externalSiteCollectionId = _siteCollectionPrincipalsConsumer.Get(notAttached.Key);

                if (externalSiteCollectionId == DEFAULT_SITE_COLLECTION_ID)
                {
                    continue;
                }
                // Only site collections that received string ids through GenerateId can hold a
                // matching entry.
                if (!_internalPrincipalBySiteCollectionIdDict.ContainsKey(externalSiteCollectionId))
                {
                    continue;
                }


                var guestPrincipal = _siteCollectionPrincipalsConsumer.Get(externalSiteCollectionId)
                    .FirstOrDefault(x => x.Id == notAttached.Key);

                if (guestPrincipal == null)
                {
                    continue;
                }

                var info = _internalPrincipalBySiteCollectionIdDict[externalSiteCollectionId]
                    .FirstOrDefault(x => x.Key.Equals(guestPrincipal.Email, StringComparison.InvariantCultureIgnoreCase));

                // When no key matches, FirstOrDefault returns a default pair with a null key and a
                // null value, so this check skips the principal.
                if (string.IsNullOrEmpty(info.Key) || info.Value == null)
                {
                    continue;
                }

                int genId = notAttached.Value.InternalPrincipalId;
                int existingTransitPrincipal = info.Value.InternalPrincipalId;

                //send
                _transitPrincipalConsumerProvider.Get().Put(new TransitPrincipal(existingTransitPrincipal, genId));
                // Only the site-collection entry becomes Attached. The numeric entry keeps its
                // state, so SendAllPrincipalState still sends it as a FakeLongPrincipal.
                _internalPrincipalBySiteCollectionIdDict[externalSiteCollectionId][info.Key] = new InternalPrincipalAttachedState(existingTransitPrincipal, AttachedState.Attached);
            }
        }

        /// <summary>
        /// Example: AddToAll(42, NotAttached) stores a new id, say 7. AddToAll(42, Attached) then
        /// upgrades the entry to Attached and still returns 7. A later NotAttached call returns 7
        /// and never downgrades the entry.
        /// </summary>
        private int AddToAll(long principalId, AttachedState attachInfoState)
        {
            if (!_internalPrincipalByPrincipalDict.TryGetValue(principalId, out var attachInfo))
            {
                attachInfo = new InternalPrincipalAttachedState(_idGenerator.GenerateId(), attachInfoState);
                _internalPrincipalByPrincipalDict[principalId] = attachInfo;
            }
            else if (attachInfo.State == AttachedState.NotAttached && attachInfoState == AttachedState.Attached)
            {
                attachInfo = new InternalPrincipalAttachedState(attachInfo.InternalPrincipalId,
                    attachInfoState);
                _internalPrincipalByPrincipalDict[principalId] = attachInfo;
            }
            return attachInfo.InternalPrincipalId;
        }

        /// <summary>
        /// Numeric entries use the id's text for their second and third constructor arguments.
        /// Email entries put the email in the second, third and fifth arguments, and each kind gets
        /// its own fake principal type.
        /// </summary>
        private void SendAllPrincipalState()
        {
            var notAttachedPrincipals = _internalPrincipalByPrincipalDict
                .Where(x => x.Value.State == AttachedState.NotAttached)
                .Select(x => new Principal(x.Value.InternalPrincipalId, x.Key.ToString(), x.Key.ToString(), string.Empty, string.Empty, string.Empty, false, false, Enums.PrincipalType.FakeLongPrincipal, Enums.WellKnownType.None));
            // Put is called even when the sequence is empty, and the provider is asked for a
            // consumer once for each batch.
            _principalConsumerProvider.Get().Put(notAttachedPrincipals);

            var notAttachedPrincipalsEmail = _internalPrincipalBySiteCollectionIdDict.Select(x => x.Value)
                .SelectMany(x => x)
                .Where(x => x.Value.State == AttachedState.NotAttached)
                .Select(x => new Principal(x.Value.InternalPrincipalId, x.Key, x.Key, string.Empty, x.Key, string.Empty, false, false, Enums.PrincipalType.FakeEmailPrincipal, Enums.WellKnownType.None));
            _principalConsumerProvider.Get().Put(notAttachedPrincipalsEmail);
        }
    }
}
