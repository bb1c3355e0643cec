/*
 * Turns in-memory database server model objects into ConfRepObjectValue2 records, each pairing a
 * header object with a list of string-valued properties; the inputs are the server, principals,
 * logins, credentials, roles, endpoints, availability groups, database settings and permission
 * targets. Each public builder starts from ConfObjectConverter.MakeConfObject with the scope name
 * and flag fixed at construction. It fills name, path, type and computer name, then calls the
 * private BuildProperties overload that matches its input type. Children are tied to a parent only
 * by the parentId number the caller passes in, and this class keeps no record of it.
 * BuildReportingRoleObject and BuildNumberedObject reshape the output of other builders rather
 * than starting fresh.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Security.Principal;
using System.Text;
using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;
using Ellavan.Common.SitLib.Upload.Importer.Farm;
using Ellavan.Common.SitLib.Utils;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;

internal sealed class ConfRepObjectBuilder2
{
	/// <summary>
	/// scopeName and scopeFlag are handed unchanged to every MakeConfObject call, so all objects
	/// from one builder instance share the same scope settings.
	/// </summary>
	private string scopeName;
	private bool scopeFlag;
	private ITraceLogger traceLogger;

	public ConfRepObjectBuilder2(string scopeName, bool scopeFlag, ITraceLogger traceLogger)
	{
		this.scopeName = scopeName;
		this.scopeFlag = scopeFlag;
		this.traceLogger = traceLogger;
	}

	/// <summary>
	/// Builds the root server record, which has no parentId. Its type name comes from
	/// ObjectTypeNames for the server's own ObjectType. ObjectGUID is not assigned here, unlike
	/// most of the child builders.
	/// </summary>
	public ConfRepObjectValue2 BuildServerObject(IReadOnlyServer server)
	{
		ConfRepComputerObject2 confRepComputerObject = ConfObjectConverter.MakeConfObject(scopeName, scopeFlag);
		confRepComputerObject.ObjectName = server.Name;
		confRepComputerObject.ObjectPath = server.Path;
		confRepComputerObject.ObjectType = ObjectTypeNames.GetObjectTypeName(server.ObjectType);
		// Every builder in this class writes this same ComputerName value.
		confRepComputerObject.ComputerName = FormatStrings.alm(1048368662);
		return new ConfRepObjectValue2(confRepComputerObject, BuildProperties(server));
	}

	/// <summary>
	/// Always yields exactly three properties, each converted with ToString. For a boolean,
	/// ToString gives "True" or "False".
	/// </summary>
	private IList<IConfRepObjectPropertyValue> BuildProperties(IReadOnlyServer server)
	{
		return new List<IConfRepObjectPropertyValue>{ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048366654), server.Version.ToString()),
		ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048366636), server.ContainedDatabaseAuthentication.ToString()),
		ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048366604), server.CommonCriteriaComplianceEnabled.ToString())};
	}

	/// <summary>
	/// Produces the hexadecimal text of the UTF-8 bytes of text, two hex digits per byte; for
	/// example "A" is the byte 0x41 and becomes "41". A null text fails in Encoding.UTF8.GetBytes.
	/// </summary>
	internal static string EncodeUtf8Hex(string text)
	{
		return new SoapHexBinary(Encoding.UTF8.GetBytes(text)).ToString();
	}

	/// <summary>
	/// Reverses a hex string into bytes and reads a binary security identifier starting at offset
	/// 0. Malformed hex or bytes that are not a valid SID make the parse or the SecurityIdentifier
	/// constructor throw.
	/// </summary>
	internal static SecurityIdentifier ParseSecurityIdentifier(string hex)
	{
		return new SecurityIdentifier(SoapHexBinary.Parse(hex).Value, 0);
	}

	/// <summary>
	/// The name falls back in order: principal.Name if it is non-empty, else the SDDL text of sid
	/// (such as "S-1-5-21-…") if sid is given, else the raw principal.Sid string, which may itself
	/// be null or empty.
	/// </summary>
	public ConfRepObjectValue2 BuildPrincipalObject(WsPrincipal principal, SecurityIdentifier sid, int parentId)
	{
		ConfRepComputerObject2 confRepComputerObject = ConfObjectConverter.MakeConfObject(scopeName, scopeFlag);
		if(string.IsNullOrEmpty(principal.Name))
		{
			if(sid != null)
			{
				confRepComputerObject.ObjectName =
				sid.Value;
			}
			else
			{
				confRepComputerObject.ObjectName =
				principal.Sid;
			}
		}
		else
		{
			confRepComputerObject.ObjectName =
			principal.Name;
		}
		confRepComputerObject.ObjectPath = null;
		// Unknown principals get the same type name as users. Any PrincipalType other than Group,
		// Unknown or User throws, so adding a new enum member needs a case here.
		switch(principal.PrincipalType)
		{
			case WsPrincipalType.Group:
			confRepComputerObject.ObjectType = FormatStrings.alm(1048367082);
			break;
			case WsPrincipalType.Unknown:
			case WsPrincipalType.User:
			confRepComputerObject.ObjectType = FormatStrings.alm(1048367046);
			break;
			default:
			throw new ArgumentOutOfRangeException(FormatStrings.alm(1048367036), principal.PrincipalType, null);
		}
		// Each call assigns a fresh random GUID, so building the same principal twice gives two
		// distinct records.
		confRepComputerObject.ObjectGUID =
		Guid.NewGuid().
		ToString();
		confRepComputerObject.ComputerName = FormatStrings.alm(1048368662);
		return new ConfRepObjectValue2(confRepComputerObject, BuildProperties(principal, sid, parentId));
	}

	/// <summary>
	/// The parent id is always first. The raw Sid string and the parsed sid's SDDL value go under
	/// two different keys, and each is added only when present. With a non-empty Sid, a non-null
	/// sid and no JobTitle, the list holds three properties.
	/// </summary>
	private IList<IConfRepObjectPropertyValue> BuildProperties(WsPrincipal principal, SecurityIdentifier sid, int parentId)
	{
		List<IConfRepObjectPropertyValue> confRepChildPropertyLists = new List<IConfRepObjectPropertyValue>();
		confRepChildPropertyLists.Add(ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048358022), PropFormatter.IntegerToDecimalString(parentId)));
		if(!string.IsNullOrEmpty(principal.Sid))
		{
			confRepChildPropertyLists.Add(ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048357086), principal.Sid));
		}
		if(sid != null)
		{
			confRepChildPropertyLists.Add(ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048357069), sid.Value));
		}
		if(!string.IsNullOrEmpty(principal.JobTitle))
		{
			confRepChildPropertyLists.Add(ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048367016), principal.JobTitle));
		}
		return confRepChildPropertyLists;
	}

	public ConfRepObjectValue2 BuildLoginObject(Login login, SecurityIdentifier sid, int parentId)
	{
		ConfRepComputerObject2 confRepComputerObject = ConfObjectConverter.MakeConfObject(scopeName, scopeFlag);
		confRepComputerObject.ObjectName =
		login.Name;
		confRepComputerObject.ObjectPath =
		login.Path;
		// SERVER_ROLE shares the default branch and throws, so roles must go through
		// BuildRoleObject instead. Windows logins and Windows groups map to the same type name.
		switch(login.LoginType)
		{
			case ServerPrincipalType.SERVER_ROLE:
			default:
			throw new ArgumentOutOfRangeException(FormatStrings.alm(1048366863), login.LoginType, null);
			case ServerPrincipalType.WINDOWS_LOGIN:
			case ServerPrincipalType.WINDOWS_GROUP:
			confRepComputerObject.ObjectType = FormatStrings.alm(1048367001);
			break;
			case ServerPrincipalType.SQL_LOGIN:
			confRepComputerObject.ObjectType = FormatStrings.alm(1048366970);
			break;
			case ServerPrincipalType.CERTIFICATE_MAPPED_LOGIN:
			confRepComputerObject.ObjectType = FormatStrings.alm(1048366939);
			break;
			case ServerPrincipalType.ASYMMETRIC_KEY_MAPPED_LOGIN:
			confRepComputerObject.ObjectType = FormatStrings.alm(1048366887);
			break;
		}
		confRepComputerObject.ObjectGUID =
		Guid.NewGuid().
		ToString();
		confRepComputerObject.ComputerName = FormatStrings.alm(1048368662);
		return new ConfRepObjectValue2(confRepComputerObject, BuildProperties(login, sid, parentId));
	}

	/// <summary>
	/// Always holds the parent id and the disabled flag ("True" or "False"). It uses the same Sid
	/// and SID-value keys as the principal overload, each added only when present.
	/// </summary>
	private IList<IConfRepObjectPropertyValue> BuildProperties(Login login, SecurityIdentifier sid, int parentId)
	{
		List<IConfRepObjectPropertyValue> confRepChildPropertyLists = new List<IConfRepObjectPropertyValue>();
		confRepChildPropertyLists.Add(ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048358022), PropFormatter.IntegerToDecimalString(parentId)));
		confRepChildPropertyLists.Add(ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048366335), login.IsDisabled.
		ToString()));
		if(!string.IsNullOrEmpty(login.Sid))
		{
			confRepChildPropertyLists.Add(ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048357086), login.Sid));
		}
		if(sid != null)
		{
			confRepChildPropertyLists.Add(ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048357069), sid.Value));
		}
		return confRepChildPropertyLists;
	}

	public ConfRepObjectValue2 BuildCredentialObject(ServerCredentials credentials, int parentId)
	{
		ConfRepComputerObject2 confRepComputerObject = ConfObjectConverter.MakeConfObject(scopeName, scopeFlag);
		confRepComputerObject.ObjectName =
		credentials.Name;
		confRepComputerObject.ObjectPath =
		credentials.Path;
		confRepComputerObject.ObjectType = FormatStrings.alm(1048347586);
		confRepComputerObject.ObjectGUID =
		Guid.NewGuid().
		ToString();
		confRepComputerObject.ComputerName = FormatStrings.alm(1048368662);
		return new ConfRepObjectValue2(confRepComputerObject, BuildProperties(credentials, parentId));
	}

	/// <summary>
	/// Always two properties: the parent id and the credential identity, passed through as is.
	/// </summary>
	private IList<IConfRepObjectPropertyValue> BuildProperties(ServerCredentials credentials, int parentId)
	{
		return new List<IConfRepObjectPropertyValue>{ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048358022), PropFormatter.IntegerToDecimalString(parentId)),
		ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048358178), credentials.CredentialIdentity)};
	}

	/// <summary>
	/// Starts from a full role record, keeping its parent, fixed-role, membership and Sid
	/// properties. It then appends a fixed suffix to the name, clears the path and replaces the
	/// GUID from BuildRoleObject with a new one. The type becomes the one BuildNamedObject uses,
	/// and a kind property is added under the key BuildNamedObject uses for NamedObject, with the
	/// literal value 6.
	/// </summary>
	public ConfRepObjectValue2 BuildReportingRoleObject(ServerRole role, bool isMember, int parentId)
	{
		ConfRepObjectValue2 confRepObjectValue2 = BuildRoleObject(role, isMember, parentId);
		confRepObjectValue2.ConfRepObject.ObjectName =
		string.Format(CultureInfo.InvariantCulture, confRepObjectValue2.ConfRepObject.ObjectName + FormatStrings.alm(1048357036));
		confRepObjectValue2.ConfRepObject.ObjectPath = null;
		confRepObjectValue2.ConfRepObject.ObjectGUID =
		Guid.NewGuid()
		.ToString();
		confRepObjectValue2.ConfRepObject.ObjectType = FormatStrings.alm(1048357017);
		confRepObjectValue2.PropertyValues.Add(ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048357002), PropFormatter.IntegerToDecimalString(6)));
		return confRepObjectValue2;
	}

	/// <summary>
	/// Always builds a NamedObject.Cluster record with a null name and then appends the number as a
	/// decimal string. The result has three properties: parent id, kind and number.
	/// </summary>
	public ConfRepObjectValue2 BuildNumberedObject(int number, int parentId)
	{
		ConfRepObjectValue2 confRepObjectValue2 = BuildNamedObject(NamedObject
		.Cluster
		, null, parentId);
		confRepObjectValue2.PropertyValues.Add(ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048366318), PropFormatter.IntegerToDecimalString(number)));
		return confRepObjectValue2;
	}

	/// <summary>
	/// The type name comes from the role's own ObjectType, so the outcome depends on
	/// ObjectTypeNames rather than on a switch here.
	/// </summary>
	public ConfRepObjectValue2 BuildRoleObject(ServerRole role, bool isMember, int parentId)
	{
		ConfRepComputerObject2 confRepComputerObject2 = ConfObjectConverter.MakeConfObject(scopeName, scopeFlag);
		confRepComputerObject2.ObjectName =
		role.Name;
		confRepComputerObject2.ObjectPath =
		role.Path;
		confRepComputerObject2.ObjectType = ObjectTypeNames.GetObjectTypeName(role.ObjectType);
		confRepComputerObject2.ObjectGUID =
		Guid.NewGuid()
		.ToString();
		confRepComputerObject2.ComputerName = FormatStrings.alm(1048368662);
		return new ConfRepObjectValue2(confRepComputerObject2, BuildProperties(role, isMember, parentId));
	}

	/// <summary>
	/// role.Sid is added without an empty check, unlike the principal and login overloads, so the
	/// property is present even when the value is null or empty.
	/// </summary>
	private IList<IConfRepObjectPropertyValue> BuildProperties(ServerRole role, bool isMember, int parentId)
	{
		return new List<IConfRepObjectPropertyValue>{ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048358022), PropFormatter.IntegerToDecimalString(parentId)),
		ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048356950), role.IsFixedRole.ToString()),
		ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048356928), isMember.ToString()),
		ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048357086), role.Sid)};
	}

	/// <summary>
	/// Every kind shares one ObjectType string. Kinds are told apart only by the integer kind
	/// property, which holds the enum's numeric value written in decimal.
	/// </summary>
	public ConfRepObjectValue2 BuildNamedObject(NamedObject kind, string name, int parentId)
	{
		ConfRepComputerObject2 confRepComputerObject = ConfObjectConverter.MakeConfObject(scopeName, scopeFlag);
		confRepComputerObject.ObjectName =
		name;
		confRepComputerObject.ObjectPath = null;
		confRepComputerObject.ObjectType = FormatStrings.alm(1048357017);
		confRepComputerObject.ObjectGUID =
		Guid.NewGuid()
		.ToString();
		confRepComputerObject.ComputerName = FormatStrings.alm(1048368662);
		return new ConfRepObjectValue2(confRepComputerObject, BuildProperties(kind, parentId));
	}

	private IList<IConfRepObjectPropertyValue> BuildProperties(NamedObject kind, int parentId)
	{
		return new List<IConfRepObjectPropertyValue>{ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048358022), PropFormatter.IntegerToDecimalString(parentId)),
		ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048357002), PropFormatter.IntegerToDecimalString((int)kind))};
	}

	/// <summary>
	/// Like BuildServerObject and BuildDatabaseObject, this leaves ObjectGUID unassigned.
	/// </summary>
	public ConfRepObjectValue2 BuildEndPointObject(EndPoint endPoint, int parentId)
	{
		ConfRepComputerObject2 confRepComputerObject = ConfObjectConverter.MakeConfObject(scopeName, scopeFlag);
		confRepComputerObject.ObjectName =
		endPoint.Name;
		confRepComputerObject.ObjectPath =
		endPoint.Path;
		confRepComputerObject.ObjectType = ObjectTypeNames.GetObjectTypeName(endPoint.ObjectType);
		confRepComputerObject.ComputerName = FormatStrings.alm(1048368662);
		return new ConfRepObjectValue2(confRepComputerObject, BuildProperties(endPoint, parentId));
	}

	/// <summary>
	/// Endpoint type, protocol and state are turned into text by EnumConvertor.GetString rather
	/// than by ToString.
	/// </summary>
	private IList<IConfRepObjectPropertyValue> BuildProperties(EndPoint endPoint, int parentId)
	{
		return new List<IConfRepObjectPropertyValue>{ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048358022), PropFormatter.IntegerToDecimalString(parentId)),
		ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048366286), EnumConvertor.GetString(endPoint.EndPointType)),
		ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048366267), EnumConvertor.GetString(endPoint.Protocol)),
		ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048357934), EnumConvertor.GetString(endPoint.State))};
	}

	public ConfRepObjectValue2 BuildAvailabilityGroupObject(AvailabilityGroup availabilityGroup, int parentId)
	{
		ConfRepComputerObject2 confRepComputerObject = ConfObjectConverter.MakeConfObject(scopeName, scopeFlag);
		confRepComputerObject.ObjectName =
		availabilityGroup.Name;
		confRepComputerObject.ObjectPath =
		availabilityGroup.Path;
		confRepComputerObject.ObjectType = ObjectTypeNames.GetObjectTypeName(availabilityGroup.ObjectType);
		confRepComputerObject.ObjectGUID =
		Guid.NewGuid()
		.ToString();
		confRepComputerObject.ComputerName = FormatStrings.alm(1048368662);
		return new ConfRepObjectValue2(confRepComputerObject, BuildProperties(availabilityGroup, parentId));
	}

	/// <summary>
	/// The availability group record carries only its parent link. Its identity lives in the name,
	/// path and type on the header object.
	/// </summary>
	private IList<IConfRepObjectPropertyValue> BuildProperties(AvailabilityGroup availabilityGroup, int parentId)
	{
		return new List<IConfRepObjectPropertyValue>{ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048358022), PropFormatter.IntegerToDecimalString(parentId))};
	}

	/// <summary>
	/// The database settings record has a null name and path. It is identified only by its fixed
	/// type and the parent id.
	/// </summary>
	public ConfRepObjectValue2 BuildDatabaseObject(SettingsSource settings, int parentId)
	{
		ConfRepComputerObject2 confRepComputerObject = ConfObjectConverter.MakeConfObject(scopeName, scopeFlag);
		confRepComputerObject.ObjectName = null;
		confRepComputerObject.ObjectPath = null;
		confRepComputerObject.ObjectType = FormatStrings.alm(1048356924);
		confRepComputerObject.ComputerName = FormatStrings.alm(1048368662);
		return new ConfRepObjectValue2(confRepComputerObject, BuildProperties(settings, parentId));
	}

	/// <summary>
	/// Property values come from the settings accessors as they stand. The first is an integer
	/// written in decimal, and the other three go through apa.
	/// </summary>
	private IList<IConfRepObjectPropertyValue> BuildProperties(SettingsSource settings, int parentId)
	{
		return new List<IConfRepObjectPropertyValue>{ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048358022), PropFormatter.IntegerToDecimalString(parentId)),
		ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048356885), PropFormatter.IntegerToDecimalString(settings.asb())),
		ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048356867), settings.asc()
		.apa()),
		ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048357363), settings.asd()
		.apa()),
		ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048357359), settings.ase()
		.apa())};
	}

	/// <summary>
	/// The type name comes from PermissionClassNames for the target, and the name and path stay
	/// null.
	/// </summary>
	public ConfRepObjectValue2 BuildOptionalIdObject(SecurableTarget target, int? id)
	{
		ConfRepComputerObject2 confRepComputerObject = ConfObjectConverter.MakeConfObject(scopeName, scopeFlag);
		confRepComputerObject.ObjectName = null;
		confRepComputerObject.ObjectPath = null;
		confRepComputerObject.ObjectType = PermissionClassNames.GetPermissionName(target);
		confRepComputerObject.ComputerName = FormatStrings.alm(1048368662);
		return new ConfRepObjectValue2(confRepComputerObject, BuildOptionalIdProperties(id));
	}

	/// <summary>
	/// A null id yields an empty list, so the object has no properties at all; an id of 5 yields a
	/// single property with the value "5". No parent id is written here.
	/// </summary>
	private IList<IConfRepObjectPropertyValue> BuildOptionalIdProperties(int? id)
	{
		List<IConfRepObjectPropertyValue> confRepChildPropertyLists = new List<IConfRepObjectPropertyValue>();
		if(id.HasValue)
		{
			confRepChildPropertyLists.Add(ConfObjectConverter.MakePropertyValue(FormatStrings.alm(1048366248), PropFormatter.IntegerToDecimalString(id.Value)));
		}
		return confRepChildPropertyLists;
	}
}
