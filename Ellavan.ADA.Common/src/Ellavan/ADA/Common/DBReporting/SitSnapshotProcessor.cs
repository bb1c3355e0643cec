/*
 * Uploads a domain snapshot file to the reporting database without effective-access data.
 * SnapshotToDatabase sets the thread priority, resolves the schema and opens the snapshot from
 * path. It then passes a SnapshotToDB built by CreateSnapshotToDbProcessor, plus a session record,
 * to SnapshotProcessor. GetAdditionalPropertiesCreator is public and
 * SitPermissionSnapshotProcessor also uses it, so a change to it affects both uploads.
 */
using System;
using System.Threading;
using Ellavan.Common.ActiveDirectory;
using trc = System.Diagnostics.Trace;
using SitSchema = Ellavan.ADA.Common.Configurations.Schema.SchemaFileLoader;
using ad = Ellavan.ADA.Common.AuditDataModel;
using dm = Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using mt = Ellavan.ADA.Common.MembershipTracking;
using sec = Ellavan.ADA.Common.Security;
using sn = Ellavan.ADA.Common.Snapshot;
using su = Ellavan.Common.StateInTimeUpload;
using utl = Ellavan.ADA.Common.Utils.CharacterEscaper;
namespace Ellavan.ADA.Common.DBReporting
{
  public class SitSnapshotProcessor : ISnapshotProcessor
  {

    private readonly dm::ScopeCommonSettings scopeSettings;

    private readonly su::ISnapshotUploaderContext snapshotContext;

    private readonly ThreadPriority processingPriority;

    private readonly IOmitListProvider omitLists;

    public SitSnapshotProcessor(dm::ScopeCommonSettings scope, su::ISnapshotUploaderContext context, ThreadPriority threadPriority, IOmitListProvider omitListProvider)
    {
      scopeSettings = scope;
      snapshotContext = context;
      processingPriority = threadPriority;
      omitLists = omitListProvider;
    }

    public void SnapshotToDatabase(string path, DateTime session, bool currentSession, Ellavan.Common.Services.Threading.ICancellationToken cancellationToken = null)
    {
      ThreadPriority originalPriority = Thread.CurrentThread.Priority;
      trc.TraceInformation(ResourceStrings.GetString(-1403027809) + originalPriority);
      Thread.CurrentThread.Priority = processingPriority;
      trc.TraceInformation(ResourceStrings.GetString(-1403027861) + Thread.CurrentThread.Priority);
      // Same order as the permission processor: cached schema first, then the live forest schema,
      // then the default schema if reading the forest throws.
      ActiveDirectorySchema schema = DirectorySchema.GetSchema(SitSchema.GetSchemaCacheDirectory(scopeSettings.Name));
      if (schema == null)
      {
        try
        {
          schema = DirectorySchema.WrapSchema(Singleton<DomainConfiguration>.Instance.GetForestNoCache(scopeSettings).Schema, SitSchema.GetSchemaCacheDirectory(scopeSettings.Name));
        }
        catch
        {
          schema = DirectorySchema.GetDefaultSchema();
        }
      }
      // Unlike the permission processor, the file is not opened through CompressedFile here; path
      // goes straight to the snapshot and to SnapshotProcessor.
      sn::DomainSnapshot snapshot = new sn::DomainSnapshot(path, scopeSettings.Name, sn::SnapshotStorageHolderCreatorFactory.GetCreatorWithDn(true));
      ISnapshotToDbProcessor snapshotToDb = CreateSnapshotToDbProcessor(scopeSettings, snapshot, schema, omitLists);
      SnapshotProcessor processor = new SnapshotProcessor(processingPriority, 500, 500);
      processor.SnapshotToDatabase(path, scopeSettings.Name, new su::ConfRepSession()
      {
        ZeroSession = currentSession,
        SessionDate = session
      }, snapshotContext, snapshotToDb, cancellationToken);
    }

    /// <summary>
    /// Builds the uploader with only the direct membership provider and passes null as the last
    /// SnapshotToDB argument. No effective-access manager is involved.
    /// </summary>
    private static ISnapshotToDbProcessor CreateSnapshotToDbProcessor(dm::ScopeCommonSettings scope, sn::DomainSnapshot snapshot, ActiveDirectorySchema schema, IOmitListProvider omitListProvider)
    {
      mt::SnapshotMembershipManager membershipManager = new mt::SnapshotMembershipManager(snapshot);
      mt::IMembershipProvider directMembershipProvider = membershipManager.GetDirectMembershipProvider();
      IAdditionalPropertiesCreator additionalPropertiesCreator = GetAdditionalPropertiesCreator(snapshot);
      IAttributeProcessor attributeProcessor = new DirectoryAttributeProcessor(new SitAttributeProcessor(scope.Name));
      return new SnapshotToDB(scope.Name, schema, directMembershipProvider, attributeProcessor, omitListProvider, additionalPropertiesCreator, null);
    }

    public static IAdditionalPropertiesCreator GetAdditionalPropertiesCreator(sn::DomainSnapshot snapshot)
    {
      ad::DomainDnsObject domainDnsObject;
      // When the snapshot has no domainDNS object, the max password age, lockout duration,
      // forest-root flag and SID used below all come from ad::DomainDnsObject.CreateDefault().
      if (!sn::DomainDnsStorageHelper.TryGetDomainDnsObject(snapshot.Storage.ObjectTypeStorage, out domainDnsObject))
      {
        trc.TraceWarning(ResourceStrings.GetString(-1403027914));
        domainDnsObject = ad::DomainDnsObject.CreateDefault();
      }
      SitUploadSettings uploadSettings = SitUploadSettingsManager.GetSettings();
      IPwdExpiringPropertyCreator pwdExpiringCreator = null;
      // Any mode other than these two cases leaves pwdExpiringCreator null. With the values
      // GetSettings returns now, the mode is ByUserOnly, so PwdExpiringCreatorByUserOnly is
      // chosen.
      switch (uploadSettings.PwdExpiringMode)
      {
        case PwdExpiringMode.ByUserOnly:
          pwdExpiringCreator = new PwdExpiringCreatorByUserOnly();
          break;
        case PwdExpiringMode.ByPwdMaxAge:
          pwdExpiringCreator = new PwdExpiringCreatorByMaxAge(domainDnsObject.MaxPwdAgeRaw);
          break;
      }
      ILockedOutPropertyCreator lockedOutCreator = null;
      // Only ByLockoutDuration gets a creator. GetSettings returns LockedOutMode.ByUserOnly, so
      // lockedOutCreator stays null with those settings.
      if (uploadSettings.LockedOutMode == LockedOutMode.ByLockoutDuration)
      {
        lockedOutCreator = new LockedOutPropertyCreatorByDuration(domainDnsObject.LockoutDurationRaw);
      }
      sec::ISddlParser sddlParser = null;
      // In a forest root domain, SID aliases are resolved against that domain's own SID. Other
      // domains use a child resolver built with the well-known null SID.
      if (domainDnsObject.IsForestRootDomain)
      {
        sddlParser = new sec::SddlParser(new sec::RootDomainSidAliasResolver(domainDnsObject.Sid));
      }
      else
      {
        sddlParser = new sec::SddlParser(new sec::ChildDomainSidAliasResolver(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.NullSid, null)));
      }
      // CharacterEscaper.UnescapeString is passed to the creator as a delegate, together with the
      // snapshot storages it reads from.
      return new SitAdditionalPropertiesCreator(snapshot.Storage.ObjectGuidStorage, snapshot.Storage.DnStorage, snapshot.Storage.ManagerUsersStorage, snapshot.Storage.OrganizationalUnitStorage, pwdExpiringCreator, lockedOutCreator, sddlParser, utl.UnescapeString);
    }
  }
}
