// The two steps of ImportTypes that CommonImporter.Import runs (ImportSharedScopeObjects, then
// ImportSegmentObjects through ImportSiteCollectionObjects for each database), lost from
// Ellavan.SQLA.Sit and written from the helpers the importer holds: the server and its server-level
// objects and principals are written first, under the server's node; each database then becomes a
// segment whose securables WriteSecurableObjects writes with their permissions.
using System;
using System.Collections.Generic;
using System.Security.Principal;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;
using Ellavan.SQLA.Sit.Upload.DataBase.ConfRep;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Reader;

internal partial class ImportTypes
{
	protected override void ImportSharedScopeObjects()
	{
		IServerReader serverReader = snapshotReader.GetServerReader();
		IReadOnlyServer server = serverReader.GetServer();
		ServerVersion = server.Version;
		// The server's node is the parent of every object the import writes.
		ImportSequence = ConfRepWriter.Write(ObjectBuilder.BuildServerObject(server));
		var segmentServer = new SegmentServer(ImportSequence, server.Name);

		foreach (ServerCredentials credentials in serverReader.GetServerCredentials())
			ConfRepWriter.Write(ObjectBuilder.BuildCredentialObject(credentials, ImportSequence), ImportSequence);
		foreach (EndPoint endPoint in serverReader.GetEndPoints())
			ConfRepWriter.Write(ObjectBuilder.BuildEndPointObject(endPoint, ImportSequence), ImportSequence);
		foreach (AvailabilityGroup availabilityGroup in serverReader.GetAvailabilityGroups())
			ConfRepWriter.Write(ObjectBuilder.BuildAvailabilityGroupObject(availabilityGroup, ImportSequence), ImportSequence);

		foreach (ServerRole role in serverReader.GetServerRoles())
			WriteServerPrincipal(ObjectBuilder.BuildRoleObject(role, IsAdminServerRole(role), ImportSequence), role.Name, role.Sid, true);
		foreach (Login login in serverReader.GetLogins())
		{
			// Only Windows logins carry a Windows SID.
			SecurityIdentifier sid = IsWindowsLogin(login) && login.SidBin != null ? new SecurityIdentifier(login.SidBin, 0) : null;
			WriteServerPrincipal(ObjectBuilder.BuildLoginObject(login, sid, ImportSequence), login.Name, login.Sid, !login.IsDisabled);
		}

		foreach (IReadOnlyDatabase database in serverReader.GetDatabases())
		{
			var segment = new ImportContext(segmentServer, database, server.Name);
			segmentInfos.Add(segment, segment);
		}
	}

	private void WriteServerPrincipal(ConfRepObjectValue2 value, string name, string sid, bool enabled)
	{
		int id = ConfRepWriter.Write(value, ImportSequence);
		var node = new SessionToken(enabled);
		node.SetRetryCount(id);
		node.SetToken(new Guid(((IConfRepObject)value.ConfRepObject).ObjectGUID));
		PrincipalNodesById[id] = node;
		principalsByName[name] = node;
		if (!string.IsNullOrEmpty(sid))
			principalsBySid[sid] = node;
	}

	private void ImportSegmentObjects(ImportContext context, List<Guid> groupIds)
	{
		IReadOnlyDatabase database = context.GetDatabase();
		IDatabaseReader reader = snapshotReader.GetDatabaseReader(database.MajorId);
		var exclusions = new ExclusionSet(context.GetObjectId());
		int securableClass = database.MajorId;

		WriteSecurableObjects(reader.GetSchemas(), exclusions, securableClass, context, PermissionClass.SCHEMA);
		WriteSecurableObjects(reader.GetUsers(), exclusions, securableClass, context, PermissionClass.USER);
		WriteSecurableObjects(reader.GetRoles(), exclusions, securableClass, context, PermissionClass.ROLE);
		WriteSecurableObjects(reader.GetApplicationRoles(), exclusions, securableClass, context, PermissionClass.APPLICATION_ROLE);
		WriteSecurableObjects(reader.GetAssemblies(), exclusions, securableClass, context, PermissionClass.ASSEMBLY);
		WriteSecurableObjects(reader.GetAsymmetricKeys(), exclusions, securableClass, context, PermissionClass.ASYMMETRIC_KEY);
		WriteSecurableObjects(reader.GetSymmetricKeys(), exclusions, securableClass, context, PermissionClass.SYMMETRIC_KEY);
		WriteSecurableObjects(reader.GetCertificates(), exclusions, securableClass, context, PermissionClass.CERTIFICATE);
		WriteSecurableObjects(reader.GetContracts(), exclusions, securableClass, context, PermissionClass.CONTRACT);
		WriteSecurableObjects(reader.GetMessageTypes(), exclusions, securableClass, context, PermissionClass.MESSAGE_TYPE);
		WriteSecurableObjects(reader.GetServices(), exclusions, securableClass, context, PermissionClass.SERVICE);
		WriteSecurableObjects(reader.GetRoutes(), exclusions, securableClass, context, PermissionClass.ROUTE);
		WriteSecurableObjects(reader.GetRemoteServiceBindings(), exclusions, securableClass, context, PermissionClass.REMOTE_SERVICE_BINDING);
		WriteSecurableObjects(reader.GetFullTextCatalogs(), exclusions, securableClass, context, PermissionClass.FULLTEXT_CATALOG);
		WriteSecurableObjects(reader.GetFullTextStopLists(), exclusions, securableClass, context, PermissionClass.FULLTEXT_STOPLIST);
		WriteSecurableObjects(reader.GetSearchPropertyLists(), exclusions, securableClass, context, PermissionClass.SEARCH_PROPERTY_LIST);
		WriteSecurableObjects(reader.GetDatabaseScopedCredentials(), exclusions, securableClass, context, PermissionClass.DATABASE_SCOPED_CREDENTIAL);
		WriteSecurableObjects(reader.GetExternalLanguages(), exclusions, securableClass, context, PermissionClass.EXTERNAL_LANGUAGE);
		WriteSecurableObjects(reader.GetTypes(), exclusions, securableClass, context, PermissionClass.TYPE);
		WriteSecurableObjects(reader.GetXmlSchemaCollections(), exclusions, securableClass, context, PermissionClass.XML_SCHEMA_COLLECTION);
		WriteSecurableObjects(reader.GetObjects(), exclusions, securableClass, context, PermissionClass.OBJECT);

		// The server principals of the segment's Windows-group users (matched by SID).
		foreach (User user in reader.GetUsers())
		{
			SessionToken node;
			if (user.UserType == DbPrincipalType.WINDOWS_GROUP && !string.IsNullOrEmpty(user.Sid) && principalsBySid.TryGetValue(user.Sid, out node))
				groupIds.Add(node.GetToken());
		}
	}
}
