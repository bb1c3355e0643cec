/*
 * For one directory object, builds the object from its DN, reads and stores its security
 * descriptor, and wraps it as an access entry with a resolved trustee. It then writes the object,
 * attribute, container, ACE and effective-permission rows into a fresh ObjectTypeRegistry that it
 * returns. The helpers share state across calls: one SidIdAllocator, one list loader, one lookup
 * schema, one ObjectTracker and one ContainersTableWriter. Permissions are evaluated only for a
 * descriptor flagged as new.
 */
using System;
using System.Diagnostics;
using System.Security.Principal;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.EffectiveAccess;

internal sealed class EffectivePermissionsReader
{
    private readonly AccessInfoProviders _accessInfoProviders;
    private readonly TrusteeResolver _trusteeResolver;
    private readonly SecurityDescriptorStore _descriptorStore;
    private readonly EffectiveAccessMapper _accessMapper;
    private readonly ObjectTracker _objectTracker;
    private readonly EffectivePermissionsMapper _permissionsMapper;
    private readonly ObjectsTableWriter _objectsWriter;
    private readonly AceTableWriter _aceWriter;
    private readonly ContainersTableWriter _containersWriter;
    private readonly EffectivePermissionsRowWriter _permissionsRowWriter;
    private readonly AttributeRowWriter _attributeWriter;

    public EffectivePermissionsReader(SnapshotFileProvider fileProvider, ScopeCommonSettings scopeSettings)
    {
        // The trustee resolver and the permissions mapper get this one allocator, so the IDs they
        // assign come from a single counter.
        var idGenerator        = new SidIdAllocator();
        var xListLoader        = new ListContainersLoader(fileProvider.DomainName, null);
        // The schema is built once here and shared by the access providers and the attribute
        // writer.
        var adLookupSchema     = CreateLookupSchema(scopeSettings);
        _accessInfoProviders   = new AccessInfoProviders(fileProvider, scopeSettings, adLookupSchema);
        _trusteeResolver       = new TrusteeResolver(idGenerator);
        _descriptorStore       = new SecurityDescriptorStore();
        _accessMapper          = new EffectiveAccessMapper(_accessInfoProviders.GetPropertySetInfoProvider(), _accessInfoProviders.GetPermissionInfoProvider());
        _objectTracker         = new ObjectTracker();
        _permissionsMapper     = new EffectivePermissionsMapper(idGenerator);
        _objectsWriter         = new ObjectsTableWriter(xListLoader);
        _aceWriter             = new AceTableWriter();
        _containersWriter      = new ContainersTableWriter();
        _permissionsRowWriter  = new EffectivePermissionsRowWriter();
        // The attribute writer receives the same tracker and containers writer that
        // UploadPermission uses.
        _attributeWriter       = new AttributeRowWriter(xListLoader, adLookupSchema, _objectTracker, _containersWriter);
    }

    public ObjectTypeRegistry GetEffectivePermissions(string objectDN)
    {
        var adObject = AdObjectFactory.Create(objectDN);

        var visitor = new ObjectTypeRegistry();
        // An omitted object returns an empty registry, and its descriptor is never read.
        if (_objectsWriter.ShouldOmit(adObject))
            return visitor;

        // The descriptor may be null. The access entry is still built, and the permission upload
        // then does nothing.
        var securityDescriptorEntity = ReadAclDescriptor(adObject);
        var accessEntry = CreateAccessEntry(adObject, securityDescriptorEntity);

        _objectsWriter.WriteRow(accessEntry, visitor);
        _attributeWriter.WriteAttributes(accessEntry, visitor);
        // The object row and attribute rows are written before the permission rows.
        UploadEffectivePermissions(securityDescriptorEntity, accessEntry, visitor);

        return visitor;
    }

    private static Ellavan.Common.ActiveDirectory.ActiveDirectorySchema CreateLookupSchema(ScopeCommonSettings scopeSettings)
    {
        try
        {
            // If the forest or schema lookup throws, the error message is traced and the default
            // schema is returned, so construction does not fail.
            var forest       = Singleton<DomainConfiguration>.Instance.GetForestNoCache(scopeSettings);
            var adLookupSchema = Ellavan.Common.ActiveDirectory.DirectorySchema.WrapSchema(forest.Schema, Ellavan.ADA.Common.Configurations.Schema.SchemaFileLoader.GetSchemaCacheDirectory(scopeSettings.Name));
            return adLookupSchema;
        }
        catch (Exception ex)
        {
            var message = ResourceStrings.GetString(-655393791) + ex.Message;
            Trace.TraceInformation(message);
            return Ellavan.Common.ActiveDirectory.DirectorySchema.GetDefaultSchema();
        }
    }

    private void UploadEffectivePermissions(SecurityDescriptorEntity securityDescriptorEntity, AccessEntry accessEntry, ObjectTypeRegistry visitor)
    {
        // A null descriptor, or one not flagged IsNew, adds no permission rows for this object.
        if (securityDescriptorEntity != null && securityDescriptorEntity.IsNew)
        {
            var eaResponses =
                _accessInfoProviders.GetAccessRequestProvider().EvaluatePermissions(securityDescriptorEntity, accessEntry.Trustee());

            foreach (var trusteePermissions in eaResponses.Permissions)
            {
                // Trustees whose response is null are skipped.
                if (trusteePermissions.Value == null)
                    continue;
                UploadPermission(trusteePermissions.Value, trusteePermissions.Key, accessEntry, visitor);
            }
            if (eaResponses.DefaultPermissions != null)
                UploadPermission(eaResponses.DefaultPermissions, null, accessEntry, visitor);
        }
    }

    private void UploadPermission(EffectiveAccessResponse response, SecurityIdentifier sid, AccessEntry accessEntry, ObjectTypeRegistry visitor)
    {
        // ACE and container rows are written only when the mapped query is flagged new. The
        // effective-permissions row below is written in every case.
        var fileInfo = _accessMapper.CreateAccessQuery(response);
        _accessMapper.ResolveNewFlag(fileInfo);

        if (fileInfo.IsNew)
        {
            foreach (var fileAce in fileInfo.GetItems())
            {
                // Items keyed by Guid.Empty are skipped and do not reach the tracker.
                if (!NeedToDownLoad(fileAce.GetKey()))
                    continue;
                var fileAceInfo = _objectTracker.GetOrAdd(fileAce.GetName(), fileAce.GetKey(), fileAce.GetObjectType());
                _objectTracker.Register(fileAceInfo);
                // A container row is written only when the tracker flags the entry as new.
                if (fileAceInfo.IsNew)
                    _containersWriter.WriteRow(fileAceInfo, visitor);
                _accessMapper.ApplyDescriptor(fileAce, fileAceInfo);
            }
            // ACE rows are written once, after every item has been given its descriptor.
            _aceWriter.WriteRows(fileInfo, visitor);
        }

        var timestamps = _permissionsMapper.CreateEntry();
        _permissionsMapper.Populate(timestamps, sid, accessEntry, fileInfo);
        _permissionsRowWriter.WriteRow(timestamps, visitor);
    }

    private SecurityDescriptorEntity ReadAclDescriptor(ADObject adObject)
    {
        // A non-null entity is saved to the store before it is returned. A null entity is returned
        // as it is.
        var add = _descriptorStore.CreateEntity(adObject);
        if (add != null) _descriptorStore.SaveDescriptor(add);
        return         add;
    }

    private AccessEntry CreateAccessEntry(ADObject adObject, SecurityDescriptorEntity add)
    {
        var accessEntry = _trusteeResolver.WrapObject(adObject);
        _trusteeResolver.AssignTrustee(accessEntry, add);
        return           accessEntry;
    }

    private bool NeedToDownLoad(Guid sid)
    {
        // Any GUID other than Guid.Empty counts as one to download.
        return sid != Guid.Empty;
    }
}
