/*
 * Uploads a domain snapshot from a compressed file to the reporting database, together with
 * effective-access data. SnapshotToDatabase sets the thread to the configured priority and
 * resolves the directory schema. It then builds a PermissionSnapshotToDB through
 * CreatePermissionSnapshotToDb and hands it, the stream's file name and a session record to
 * SnapshotProcessor. The file stream and PermissionSnapshotToDB stay open for the whole upload and
 * are disposed when it returns.
 */
using System;
using System.IO;
using System.Threading;
using Ellavan.ADA.Common.IO;
using Ellavan.Common.Services.IO;
using trc = System.Diagnostics.Trace;
using SitSchema = Ellavan.ADA.Common.Configurations.Schema.SchemaFileLoader;
using dm = Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using mt = Ellavan.ADA.Common.MembershipTracking;
using sn = Ellavan.ADA.Common.Snapshot;
using su = Ellavan.Common.StateInTimeUpload;
using utl = Ellavan.ADA.Common.Utils.CharacterEscaper;
namespace Ellavan.ADA.Common.DBReporting
{
  public class SitPermissionSnapshotProcessor : ISnapshotProcessor
  {

    private readonly dm::ScopeCommonSettings scopeSettings;

    private readonly su::ISnapshotUploaderContext snapshotContext;

    private readonly ThreadPriority processingPriority;

    private readonly IOmitListProvider omitLists;

    public SitPermissionSnapshotProcessor(dm::ScopeCommonSettings scope, su::ISnapshotUploaderContext uploaderContext, ThreadPriority threadPriority, IOmitListProvider omitListProvider)
    {
      scopeSettings = scope;
      snapshotContext = uploaderContext;
      processingPriority = threadPriority;
      omitLists = omitListProvider;
    }

    public void SnapshotToDatabase(string path, DateTime session, bool currentSession, Ellavan.Common.Services.Threading.ICancellationToken cancellationToken = null)
    {
      // The priority is traced before and after switching, so the logs show which priority the
      // upload ran at.
      ThreadPriority originalPriority = Thread.CurrentThread.Priority;
      trc.TraceInformation(ResourceStrings.GetString(-1403034815) + originalPriority);
      Thread.CurrentThread.Priority = processingPriority;
      trc.TraceInformation(ResourceStrings.GetString(-1403034845) + Thread.CurrentThread.Priority);
      // SnapshotProcessor gets this stream's Name rather than path, so it works on the file that
      // CompressedFile opened.
      using (FileStream snapshotStream = new CompressedFile(path).BeginUsingStream())
      {
        sn::DomainSnapshot snapshot = new sn::DomainSnapshot(path, scopeSettings.Name, sn::SnapshotStorageHolderCreatorFactory.GetCreatorWithDn(true));
        Ellavan.Common.ActiveDirectory.ActiveDirectorySchema schema = Ellavan.Common.ActiveDirectory.DirectorySchema.GetSchema(SitSchema.GetSchemaCacheDirectory(scopeSettings.Name));
        // The schema is looked up in order: first the cached copy for this scope, then a fresh
        // read of the forest schema wrapped with the same cache directory. If reading the forest
        // throws anything, the built-in default schema is used.
        if (schema == null)
        {
          try
          {
            schema = Ellavan.Common.ActiveDirectory.DirectorySchema.WrapSchema(Singleton<DomainConfiguration>.Instance.GetForestNoCache(scopeSettings).Schema, SitSchema.GetSchemaCacheDirectory(scopeSettings.Name));
          }
          catch
          {
            schema = Ellavan.Common.ActiveDirectory.DirectorySchema.GetDefaultSchema();
          }
        }
        using (PermissionSnapshotToDB snapshotToDb = CreatePermissionSnapshotToDb(scopeSettings, schema, snapshot, omitLists))
        {
          SnapshotProcessor processor = new SnapshotProcessor(processingPriority, 500, 500);
          processor.SnapshotToDatabase(snapshotStream.Name, scopeSettings.Name, new su::ConfRepSession()
          {
            ZeroSession = currentSession,
            SessionDate = session
          }, snapshotContext, snapshotToDb, cancellationToken);
        }
      }
    }

    /// <summary>
    /// Wires two membership views of one snapshot. The direct provider feeds the plain object
    /// upload in SnapshotToDB. The expanded provider feeds EffectiveAccessManager, which also needs
    /// the control access rights read from the snapshot's object-type storage. Additional
    /// properties come from SitSnapshotProcessor.GetAdditionalPropertiesCreator, so both processors
    /// compute them the same way.
    /// </summary>
    private static PermissionSnapshotToDB CreatePermissionSnapshotToDb(dm::ScopeCommonSettings scope, Ellavan.Common.ActiveDirectory.ActiveDirectorySchema schema, sn::DomainSnapshot snapshot, IOmitListProvider omitListProvider)
    {
      mt::SnapshotMembershipManager membershipManager = new mt::SnapshotMembershipManager(snapshot);
      mt::IMembershipProvider directMembershipProvider = membershipManager.GetDirectMembershipProvider();
      IAdditionalPropertiesCreator additionalPropertiesCreator = SitSnapshotProcessor.GetAdditionalPropertiesCreator(snapshot);
      IAttributeProcessor attributeProcessor = new DirectoryAttributeProcessor(new SitAttributeProcessor(scope.Name));
      SnapshotToDB snapshotToDb = new SnapshotToDB(scope.Name, schema, directMembershipProvider, attributeProcessor, omitListProvider, additionalPropertiesCreator, null);
      Configurations.ControlAccessRightsCollection controlAccessRights = new Configurations.ControlAccessRightsCollection(new Configurations.ControlAccessRightsSnapshotCollection(snapshot.Storage.ObjectTypeStorage));
      AuthzEffectiveAccessRequestSchemaProvider schemaProvider = new AuthzEffectiveAccessRequestSchemaProvider(schema, controlAccessRights);
      mt::IMembershipProvider expandedMembershipProvider = membershipManager.GetExpandedMembershipProvider();
      EffectiveAccessManager effectiveAccessManager = new EffectiveAccessManager(schemaProvider, schema, controlAccessRights, expandedMembershipProvider, snapshot);
      return new PermissionSnapshotToDB(snapshotToDb, effectiveAccessManager, snapshot);
    }
  }
}
