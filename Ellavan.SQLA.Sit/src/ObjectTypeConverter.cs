/*
 * Maps each ObjectType to its object path resource string through a static dictionary that is
 * filled when the type initializes. GetTypeName looks a type up and throws
 * ArgumentOutOfRangeException for any type that has no entry. A new ObjectType therefore needs a
 * line in this table before GetTypeName can return a name for it.
 */
using System;
using System.Collections.Generic;

using Ellavan.SQLA.Sit.ObjectModel;


internal static partial class ObjectTypeConverter
{
    /// <summary>
    /// The values are read from NwResource when the table is built, so later lookups return those
    /// stored strings rather than reading the resources again.
    /// </summary>
    private static Dictionary<ObjectType, string> _entityTypeDispatcher = new Dictionary<ObjectType, string>
    {
        { ObjectType.Database, NwResource.SQL_Database_ObjPath },
        { ObjectType.DbBackup, NwResource.SQL_DbBackup_ObjPath },
        { ObjectType.DbFile, NwResource.SQL_DbFile_ObjPath },
        { ObjectType.FileGroup, NwResource.SQL_FileGroup_ObjPath },
        { ObjectType.ApplicationRole, NwResource.SQL_ApplicationRole_ObjPath },
        { ObjectType.Assembly, NwResource.SQL_Assembly_ObjPath },
        { ObjectType.AsymmetricKey, NwResource.SQL_AsymmetricKey_ObjPath },
        { ObjectType.Certificate, NwResource.SQL_Certificate_ObjPath },
        { ObjectType.Contract, NwResource.SQL_Contract_ObjPath },
        { ObjectType.DatabaseScopedCredential, NwResource.SQL_DatabaseScopedCredential_ObjPath },
        { ObjectType.FullTextCatalog, NwResource.SQL_FullTextCatalog_ObjPath },
        { ObjectType.FullTextStopList, NwResource.SQL_FullTextStopList_ObjPath },
        { ObjectType.MessageType, NwResource.SQL_MessageType_ObjPath },
        { ObjectType.RemoteServiceBinding, NwResource.SQL_RemoteServiceBinding_ObjPath },
        { ObjectType.Route, NwResource.SQL_Route_ObjPath },
        { ObjectType.SearchPropertyList, NwResource.SQL_SearchPropertyList_ObjPath },
        { ObjectType.Service, NwResource.SQL_Service_ObjPath },
        { ObjectType.SymmetricKey, NwResource.SQL_SymmetricKey_ObjPath },
        { ObjectType.ExternalLanguage, NwResource.SQL_ExternalLanguage_ObjPath },
        { ObjectType.Schema, NwResource.SQL_Schema_ObjPath },
        { ObjectType.Type, NwResource.SQL_Type_ObjPath },
        { ObjectType.XmlSchemaCollection, NwResource.SQL_XmlSchemaCollection_ObjPath }            
    };

    public static string GetTypeName(ObjectType objType)
    {
        string result;

        // TryGetValue is used instead of the indexer, so a missing key reaches the throw below
        // rather than raising KeyNotFoundException. That way the caller sees the offending value.
        if (!_entityTypeDispatcher.TryGetValue(objType, out result))
        {
            // The null message leaves the exception's default text in place, while the exception
            // still carries the parameter name and the actual value that failed.
            throw new ArgumentOutOfRangeException("objType", objType, null);
        }

        return result;
    }
}
