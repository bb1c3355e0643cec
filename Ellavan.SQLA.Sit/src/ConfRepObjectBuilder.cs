using System;
using System.Collections.Generic;
using System.Security.Principal;

using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;
using Ellavan.Common.SitLib.Upload.Importer.Farm;
using Ellavan.SQLA.Sit.Global.Resources;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;

/// <summary>
/// Builds configuration reporting objects for structures of Microsoft Sql Server
/// </summary>
internal sealed class ConfRepObjectBuilder
{
    /// <summary>
    /// ComputerName for objects
    /// </summary>
    private string _ComputerNameForObjects;
    /// <summary>
    /// Passed unchanged into every record this builder makes, so all records from one instance
    /// share the same evaluation method.
    /// </summary>
    private readonly bool _shareEvaluationMethod;

    /// <summary>
    /// Constructs an instance of the <see cref="ConfRepObjectBuilder"/> class
    /// </summary>
    /// <param name="computerNameForObjects">computerName we collected structure for</param>
    /// <param name="shareEvaluationMethod">evaluation method passed to created objects</param>
    public ConfRepObjectBuilder(string computerNameForObjects, bool shareEvaluationMethod)
    {
        // Every record is created for this computer name, while the per-call computerName argument
        // overwrites each record's ComputerName afterwards.
        this._ComputerNameForObjects = computerNameForObjects;
        this._shareEvaluationMethod = shareEvaluationMethod;
    }

    #region Server props conversion

    /// <summary>
    /// Creates list with a single integer property value
    /// </summary>
    /// <param name="propertyName">name of the property</param>
    /// <param name="value">value of the property</param>
    /// <returns>List of propertyValues</returns>
    private static IList<IConfRepObjectPropertyValue> ConvertToPropertyValues(string propertyName, int value)
    {
        // Wraps a single integer property in a list, so callers can AddRange it or pass it
        // straight to a record.
        List<IConfRepObjectPropertyValue> result = new List<IConfRepObjectPropertyValue>();

        result.Add(ConfObjectConverter.MakePropertyValue(propertyName,
                PropFormatter.IntegerToDecimalString(value)));

        return result;
    }

    /// <summary>
    /// Create confRepObject for server identity
    /// </summary>
    /// <param name="objectId">Id</param>
    /// <param name="computers">Logical Processor Count</param>
    /// <param name="objectType">ObjectType</param>
    /// <param name="computerName">Computer Name</param>
    /// <param name="memoryUtilizationDescription">Memory utilization description</param>
    /// <returns>Confrep Object with base properties</returns>
    public ConfRepObjectValue2 CreateObjectIdValue(
        ObjectId objectId,
        int computers,
        int objectType,
        string computerName,
        string memoryUtilizationDescription)
    {
        ConfRepComputerObject2 computerObject = ConfObjectConverter.MakeConfObject(this._ComputerNameForObjects, this._shareEvaluationMethod);
        // The server record has no name or path. Its identity rests on the ObjectId properties
        // added below.
        computerObject.ObjectName = null;
        computerObject.ObjectPath = null;
        computerObject.ObjectType = StringIds.ConfRepServerType;
        computerObject.ComputerName = computerName;

        ConfRepObjectValue2 result = new ConfRepObjectValue2(computerObject, this.GetServerBaseConfRepObjectPropertyValues2(objectId, computers, objectType, memoryUtilizationDescription));
        return result;
    }

    /// <summary>
    /// Returns a list of propertyValues related to ServerObject
    /// </summary>
    /// <param name="objectId">Id</param>
    /// <param name="computers">Logical Processor Count</param>
    /// <param name="objectType">ObjectType</param>
    /// <param name="memoryUtilizationDescription">Memory utilization description</param>
    /// <returns>A list of propertyValues</returns>
    private IList<IConfRepObjectPropertyValue> GetServerBaseConfRepObjectPropertyValues2(
        ObjectId objectId,
        int computers,
        int objectType,
        string memoryUtilizationDescription)
    {
        List<IConfRepObjectPropertyValue> list = new List<IConfRepObjectPropertyValue>();
        // Type is added first, as in every other property list here.
        list.AddRange(ConvertToPropertyValues(ConfigurationReportingPropery.Type, objectType));

        list.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.LogicalProcessorCount,
            PropFormatter.IntegerToDecimalString(computers)));

        list.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.ServerObjectId,
            PropFormatter.IntegerToDecimalString(objectId.Id)));

        list.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.ObjectIdType,
            PropFormatter.IntegerToDecimalString((int)objectId.Type)));

        // The server record always includes memory utilization, even when the description is null
        // or empty. The database record skips it in that case.
        list.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.ServerMemoryUtilization,
            memoryUtilizationDescription));
        return list;
    }

    /// <summary>
    /// Creates ConfRepObjectValue2 for Database
    /// </summary>
    /// <param name="db">IDatabase</param>
    /// <param name="computers">Logical Processor Count</param>
    /// <param name="memoryUtilizationDescription">Memory utilization description</param>
    /// <param name="objectType">int Type of object for Confrep</param>
    /// <param name="computerName"></param>
    /// <returns></returns>
    public ConfRepObjectValue2 CreateDatabaseValue(
        IReadOnlyDatabase db,
        int? computers,
        string memoryUtilizationDescription,
        int objectType,
        string computerName)
    {
        ConfRepComputerObject2 confRepObject = ConfObjectConverter.MakeConfObject(this._ComputerNameForObjects, this._shareEvaluationMethod);
        confRepObject.ObjectName = db.Name;
        confRepObject.ObjectPath = db.Path;
        confRepObject.ObjectType = ObjectTypeConverter.GetConfRepObjectType(db.ObjectType);
        confRepObject.ComputerName = computerName;


        ConfRepObjectValue2 result = new ConfRepObjectValue2(
            confRepObject,
            this.RetriveUserDbProperties(db, computers, memoryUtilizationDescription, objectType));

        return result;
    }

    /// <summary>
    /// Returns List of IConfRepObjectPropertyValue for Database
    /// </summary>
    /// <param name="db">Database to convert</param>
    /// <param name="computers">Logical Processor Count</param>
    /// <param name="memoryUtilizationDescription">Memory utilization description</param>
    /// <param name="objectType">Database id in type</param>
    /// <returns>List of IConfRepObjectPropertyValue for Database</returns>
    private IList<IConfRepObjectPropertyValue> RetriveUserDbProperties(
        IReadOnlyDatabase db,
        int? computers,
        string memoryUtilizationDescription,
        int objectType)
    {
        List<IConfRepObjectPropertyValue> result = new List<IConfRepObjectPropertyValue>();

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.DatabaseType,
            PropFormatter.IntegerToDecimalString(objectType)));

        // ComputerCount appears only when a count is supplied. An absent count is left out rather
        // than written as zero.
        if (computers.HasValue)
        {
            result.Add(ConfObjectConverter.MakePropertyValue(
                ConfigurationReportingPropery.ComputerCount,
                PropFormatter.IntegerToDecimalString(computers.Value)));
        }

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.IsAutoShrink,
            db.IsAutoShrink.ToString()));

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.IsReadOnly,
            db.IsReadOnly.ToString()));

        // Size is reported only for an online database not in single-user mode, so the record
        // carries no Size property at all otherwise. Reading Size in other states may fail or give
        // a stale value, so keep this guard if more states are added.
        if (db.State == DbState.ONLINE && db.UserAccess != DbUserAccess.SINGLE_USER)
        {
            result.Add(ConfObjectConverter.MakePropertyValue(
                ConfigurationReportingPropery.Size,
                PropFormatter.IntegerToDecimalString((ulong)db.Size)));
        }

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.State,
            EnumConvertor.GetString(db.State)));

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.UserAccess,
            EnumConvertor.GetString(db.UserAccess)));

        // A missing Containment value is reported as the enum's default member, never omitted. A
        // null and an explicit default therefore upload the same string.
        Containment containment = db.Containment.GetValueOrDefault();
        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.Containment,
            EnumConvertor.GetString(containment)));

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.IsEncrypted,
            db.IsEncrypted.ToString()));

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.ObjectId,
            PropFormatter.IntegerToDecimalString(db.ObjectId.Id)));

        if (!string.IsNullOrEmpty(memoryUtilizationDescription))
        {
            result.Add(ConfObjectConverter.MakePropertyValue(
                ConfigurationReportingPropery.MemoryUtilization,
                memoryUtilizationDescription));
        }

        return result;
    }

    #endregion Server props conversion

    #region Database props conversion

    /// <summary>
    /// Returns ConfRepObjectValue2 for DatabaseBackup object
    /// </summary>
    /// <param name="db">DatabaseBackup to convert</param>
    /// <param name="objectType">Database id in type</param>
    /// <param name="computerName">Computer name of the object</param>
    /// <returns>ConfRepObjectValue2 for DatabaseBackup object.</returns>
    public ConfRepObjectValue2 CreateBackupValue(DatabaseBackup db, int objectType, string computerName)
    {
        ConfRepComputerObject2 confRepObject = ConfObjectConverter.MakeConfObject(this._ComputerNameForObjects, this._shareEvaluationMethod);
        // Backup records have no name or path. They are identified by type and the timestamps
        // below.
        confRepObject.ObjectName = null;
        confRepObject.ObjectPath = null;
        confRepObject.ObjectType = ObjectTypeConverter.GetConfRepObjectType(db.ObjectType);
        confRepObject.ComputerName = computerName;

        ConfRepObjectValue2 result = new ConfRepObjectValue2(confRepObject, RetriveUserDbProperties(db, objectType));

        return result;
    }

    /// <summary>
    /// Returns base props for ConfRepObjectValue2 for DatabaseBackup object
    /// </summary>
    /// <param name="db">DatabaseBackup to convert</param>
    /// <param name="objectType">Database id in type</param>
    /// <returns>List of IConfRepObjectPropertyValue for Database</returns>
    private IList<IConfRepObjectPropertyValue> RetriveUserDbProperties(DatabaseBackup db, int objectType)
    {
        List<IConfRepObjectPropertyValue> result = new List<IConfRepObjectPropertyValue>();

        result.Add(ConfObjectConverter.MakePropertyValue(
           ConfigurationReportingPropery.Type,
           PropFormatter.IntegerToDecimalString(objectType)));

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.BackupType,
            StringIds.ConfRepBackupTypeCaption,
             db.BackupType));

        // LastBackup is written as raw DateTime ticks, not as a formatted date. Ticks are never
        // negative, so the ulong cast keeps the value, e.g. 638000000000000000 prints as is.
        DateTime lastBackupTs = db.LastBackup;
        result.Add(ConfObjectConverter.MakePropertyValue(
                        ConfigurationReportingPropery.LastBackupLocal,
                        StringIds.ConfRepLastBackupLocalCaption,
                        PropFormatter.IntegerToDecimalString((ulong)lastBackupTs.Ticks)));

        // The UTC property is added only when LastBackupUtc is present. ToUniversalTime treats an
        // Unspecified kind as local time, so the stored Kind decides whether an offset is applied.
        if (db.LastBackupUtc != null)
        {
            result.Add(ConfObjectConverter.MakePropertyValue(
                        ConfigurationReportingPropery.LastBackupUTC,
                        PropFormatter.IntegerToDecimalString((ulong)db.LastBackupUtc.Value.ToUniversalTime().Ticks)));
        }

        return result;
    }

    /// <summary>
    /// Returns ConfRepObjectValue2 for DatabaseFile object
    /// </summary>
    /// <param name="file">DatabaseFile to convert</param>
    /// <param name="objectType">Database id in type</param>
    /// <returns>ConfRepObjectValue2</returns>
    public ConfRepObjectValue2 CreateDataFileValue(DatabaseFile file, int objectType, string computerName)
    {
        ConfRepComputerObject2 confRepObject = ConfObjectConverter.MakeConfObject(this._ComputerNameForObjects, this._shareEvaluationMethod);
        confRepObject.ObjectName = file.FileName;
        // Files are named by file name only, with no path, and link to their filegroup by the
        // Filegroup property.
        confRepObject.ObjectPath = null;
        confRepObject.ObjectType = ObjectTypeConverter.GetConfRepObjectType(file.ObjectType);
        confRepObject.ComputerName = computerName;

        ConfRepObjectValue2 result = new ConfRepObjectValue2(confRepObject, this.RetriveDatabaseFileProperties(file, objectType));

        return result;
    }

    /// <summary>
    /// Returns List of IConfRepObjectPropertyValue for DatabaseFile
    /// </summary>
    /// <param name="file">DatabaseFile to convert</param>
    /// <param name="objectType">Database id in type</param>
    /// <returns>List of IConfRepObjectPropertyValue for DatabaseFile</returns>
    private IList<IConfRepObjectPropertyValue> RetriveDatabaseFileProperties(DatabaseFile file, int objectType)
    {
        List<IConfRepObjectPropertyValue> result = new List<IConfRepObjectPropertyValue>();

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.Type,
            PropFormatter.IntegerToDecimalString(objectType)));

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.Filegroup,
            file.FileGroup));

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.Usage,
            EnumConvertor.GetString(file.Usage)));


        return result;
    }

    /// <summary>
    /// Creates ConfRepObjectValue2 for Filegroup
    /// </summary>
    /// <param name="fileGroup">Filegroup to convert</param>
    /// <param name="objectType">Database ObjectType for FileGroup </param>
    /// <param name="computerName"></param>
    /// <returns>ConfRepObjectValue2</returns>
    public ConfRepObjectValue2 CreateFileGroupValue(FileGroup fileGroup, int objectType, string computerName)
    {
        ConfRepComputerObject2 confRepObject = ConfObjectConverter.MakeConfObject(this._ComputerNameForObjects, this._shareEvaluationMethod);
        confRepObject.ObjectName = fileGroup.Name;
        confRepObject.ObjectPath = null;
        confRepObject.ObjectType = ObjectTypeConverter.GetConfRepObjectType(fileGroup.ObjectType);
        confRepObject.ComputerName = computerName;

        ConfRepObjectValue2 result = new ConfRepObjectValue2(confRepObject, this.RetriveFileGroupProperties(fileGroup, objectType));

        return result;
    }

    /// <summary>
    /// Returns List of IConfRepObjectPropertyValue for FileGroup
    /// </summary>
    /// <param name="fileGroup">FileGroup to convert</param>
    /// <param name="objectType">Database id in type</param>
    /// <returns></returns>
    private IList<IConfRepObjectPropertyValue> RetriveFileGroupProperties(FileGroup fileGroup, int objectType)
    {
        IList<IConfRepObjectPropertyValue> result = new List<IConfRepObjectPropertyValue>
                                                         {
                                                             ConfObjectConverter.MakePropertyValue(
                                                                 ConfigurationReportingPropery.Type,
                                                                 PropFormatter.IntegerToDecimalString(objectType)),

                                                             ConfObjectConverter.MakePropertyValue(
                                                                 ConfigurationReportingPropery.ObjectId,
                                                                 PropFormatter.IntegerToDecimalString(fileGroup.Id)),

                                                             ConfObjectConverter.MakePropertyValue(
                                                                 ConfigurationReportingPropery.IsDefault,
                                                                 fileGroup.IsDefault.ToString()),

                                                             ConfObjectConverter.MakePropertyValue(
                                                                 ConfigurationReportingPropery.IsSystem,
                                                                 fileGroup.IsSystem.ToString()),

                                                             ConfObjectConverter.MakePropertyValue(
                                                                 ConfigurationReportingPropery.IsReadOnly,
                                                                 fileGroup.IsReadOnly.ToString()),
                                                         };

        return result;
    }

    /// <summary>
    /// Creates ConfRepObjectValue2 for SitSecurableObject
    /// </summary>
    /// <param name="securableObject">SitSecurableObject to convert</param>
    /// <param name="objectType">Database id in type</param>
    /// <param name="computerName"></param>
    /// <returns>ConfRepObjectValue2</returns>
    public ConfRepObjectValue2 CreateSecurableValue(SitSecurableObject securableObject,
        int objectType, string computerName)
    {
        ConfRepComputerObject2 confRepObject = ConfObjectConverter.MakeConfObject(this._ComputerNameForObjects, this._shareEvaluationMethod);
        confRepObject.ObjectName = securableObject.Name;
        confRepObject.ObjectPath = securableObject.Path;
        confRepObject.ObjectType = ObjectTypeConverter.GetConfRepObjectType(securableObject.ObjectType);
        confRepObject.ComputerName = computerName;

        // Securables get just the Type property, built by the shared single-integer helper.
        ConfRepObjectValue2 result = new ConfRepObjectValue2(confRepObject,
            ConvertToPropertyValues(ConfigurationReportingPropery.Type, objectType));

        return result;
    }

    /// <summary>
    /// Creates ConfRepObjectValue2 for DatabaseScopedCredential
    /// </summary>
    /// <param name="credential">DatabaseScopedCredential to convert</param>
    /// <param name="objectType">Database id in type</param>
    /// <param name="computerName"></param>
    /// <returns></returns>
    public ConfRepObjectValue2 CreateCredentialValue(DatabaseScopedCredential credential, int objectType, string computerName)
    {
        ConfRepComputerObject2 confRepObject = ConfObjectConverter.MakeConfObject(this._ComputerNameForObjects, this._shareEvaluationMethod);
        confRepObject.ObjectName = credential.Name;
        confRepObject.ObjectPath = credential.Path;
        confRepObject.ObjectType = ObjectTypeConverter.GetConfRepObjectType(credential.ObjectType);
        confRepObject.ComputerName = computerName;

        ConfRepObjectValue2 result = new ConfRepObjectValue2(confRepObject, RetriveScopedCredentialProperties(credential, objectType));

        return result;
    }

    /// <summary>
    /// Returns List of IConfRepObjectPropertiesValue for DatabaseScopedCredential
    /// </summary>
    /// <param name="credential">DatabaseScopedCredential to convert</param>
    /// <param name="objectType">Database id in type</param>
    /// <returns></returns>
    private IList<IConfRepObjectPropertyValue> RetriveScopedCredentialProperties(DatabaseScopedCredential credential, int objectType)
    {
        IList<IConfRepObjectPropertyValue> result = new List<IConfRepObjectPropertyValue>();

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.Type,
            PropFormatter.IntegerToDecimalString(objectType)));

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.CredentialIdentity,
            credential.CredentialIdentity));

        return result;
    }

    /// <summary>
    /// Creates ConfRepObjectValue2 for Schema
    /// </summary>
    /// <param name="schema">Schema to convert</param>
    /// <param name="objectType">Database id in type</param>
    /// <returns></returns>
    public ConfRepObjectValue2 CreateSchemaValue(Schema schema, int objectType, string computerName)
    {
        ConfRepComputerObject2 confRepObject = ConfObjectConverter.MakeConfObject(this._ComputerNameForObjects, this._shareEvaluationMethod);
        confRepObject.ObjectName = schema.Name;
        confRepObject.ObjectPath = schema.Path;
        confRepObject.ObjectType = ObjectTypeConverter.GetConfRepObjectType(schema.ObjectType);
        confRepObject.ComputerName = computerName;

        ConfRepObjectValue2 result = new ConfRepObjectValue2(confRepObject, RetriveSchemaProperties(objectType));

        return result;
    }

    /// <summary>
    /// Returns List of IConfRepObjectPropertyValue for Schema
    /// </summary>
    /// <param name="objectType">Database id in type</param>
    /// <returns></returns>
    private IList<IConfRepObjectPropertyValue> RetriveSchemaProperties(int objectType)
    {

        IList<IConfRepObjectPropertyValue> result = new List<IConfRepObjectPropertyValue>();

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.Type,
            PropFormatter.IntegerToDecimalString(objectType)));

        return result;
    }

    /// <summary>
    /// Creates ConfRepObjectValue2 for SqlType
    /// </summary>
    /// <param name="sqlType">SqlType to convert</param>
    /// <param name="objectType">Database id in type</param>
    /// <returns></returns>
    public ConfRepObjectValue2 CreateSqlTypeValue(SqlType sqlType, int objectType, string computerName)
    {
        ConfRepComputerObject2 confRepObject = ConfObjectConverter.MakeConfObject(this._ComputerNameForObjects, this._shareEvaluationMethod);
        confRepObject.ObjectName = sqlType.Name;
        confRepObject.ObjectPath = sqlType.Path;
        confRepObject.ObjectType = ObjectTypeConverter.GetConfRepObjectType(sqlType.ObjectType);
        confRepObject.ComputerName = computerName;


        ConfRepObjectValue2 result = new ConfRepObjectValue2(confRepObject, RetriveSqlTypeProperties(objectType, sqlType.SqlTypeType));

        return result;
    }

    /// <summary>
    /// Returns List of IConfRepObjectPropertiesValue for SqlType
    /// </summary>
    /// <param name="objectType">Database id in type</param>
    /// <param name="sqlTypeType">SqlType Type</param>
    /// <returns></returns>
    private IList<IConfRepObjectPropertyValue> RetriveSqlTypeProperties(int objectType, SqlTypeType sqlTypeType)
    {
        IList<IConfRepObjectPropertyValue> result = new List<IConfRepObjectPropertyValue>();

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.Type,
            PropFormatter.IntegerToDecimalString(objectType)));

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.SqlTypeType,
            EnumConvertor.GetString(sqlTypeType)));

        return result;
    }

    /// <summary>
    /// Creates ConfRepObjectValue2 for XmlSchemaCollection
    /// </summary>
    /// <param name="collection"></param>
    /// <param name="objectType">Database id in type</param>
    /// <returns>ConfRepObjectValue2</returns>
    public ConfRepObjectValue2 CreateXmlSchemaCollectionValue(XmlSchemaCollection collection, int objectType, string computerName)
    {
        ConfRepComputerObject2 confRepObject = ConfObjectConverter.MakeConfObject(this._ComputerNameForObjects, this._shareEvaluationMethod);
        confRepObject.ObjectName = collection.Name;
        confRepObject.ObjectPath = collection.Path;
        confRepObject.ObjectType = ObjectTypeConverter.GetConfRepObjectType(collection.ObjectType);
        confRepObject.ComputerName = computerName;

        ConfRepObjectValue2 result = new ConfRepObjectValue2(confRepObject, RetriveXmlSchemaCollectionProperties(objectType));

        return result;
    }

    /// <summary>
    /// Returns the list of IConfRepObjectPropertyValue for XmlSchemaCollection
    /// </summary>
    /// <param name="objectType">Database id in type </param>
    /// <returns>the list of IConfRepObjectPropertyValue for XmlSchemaCollection</returns>
    private IList<IConfRepObjectPropertyValue> RetriveXmlSchemaCollectionProperties(int objectType)
    {
        IList<IConfRepObjectPropertyValue> result = new List<IConfRepObjectPropertyValue>();

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.Type,
            PropFormatter.IntegerToDecimalString(objectType)));

        return result;
    }

    /// <summary>
    /// Creates ConfRepObjectValue2 for Table
    /// </summary>
    /// <param name="table">Table to convert</param>
    /// <param name="objectType">Database id in type</param>
    /// <returns>ConfRepObjectValue2</returns>
    public ConfRepObjectValue2 CreateTableValue(Table table, int objectType, string computerName)
    {
        // Only user tables are accepted here. Any other SqlObjectType throws before a record is
        // built, so callers must route system, internal and external tables elsewhere.
        if (table.SqlObjectType != SqlObjectType.USER_TABLE)
        {
            throw new ArgumentOutOfRangeException("table", table.SqlObjectType, null);
        }

        ConfRepComputerObject2 confRepObject = ConfObjectConverter.MakeConfObject(this._ComputerNameForObjects, this._shareEvaluationMethod);
        confRepObject.ObjectName = table.Name;
        confRepObject.ObjectPath = table.Path;
        // The object type comes from SqlObjectType, not from ObjectTypeConverter as for the other
        // objects, so both converters must know USER_TABLE.
        confRepObject.ObjectType = SqlObjectTypeConverter.GetConfRepObjectType(table.SqlObjectType);
        confRepObject.ComputerName = computerName;

        ConfRepObjectValue2 result = new ConfRepObjectValue2(confRepObject, this.RetriveTableProperties(table, objectType));

        return result;
    }

    /// <summary>
    /// Creates list of IConfRepObjectPropertiesValue for Table
    /// </summary>
    /// <param name="table">Table to convert</param>
    /// <param name="objectType">Database id in type</param>
    /// <returns>list of IConfRepObjectPropertiesValue for Table</returns>
    private IList<IConfRepObjectPropertyValue> RetriveTableProperties(Table table, int objectType)
    {

        IList<IConfRepObjectPropertyValue> result = new List<IConfRepObjectPropertyValue>
                                                         {
                                                            ConfObjectConverter.MakePropertyValue(
                                                                ConfigurationReportingPropery.Type,
                                                                PropFormatter.IntegerToDecimalString(objectType)
                                                                ),

                                                               ConfObjectConverter.MakePropertyValue(
                                                                 ConfigurationReportingPropery.TextInRowLimit,
                                                                 PropFormatter.IntegerToDecimalString(table.TextInRowLimit)
                                                                ),

                                                                ConfObjectConverter.MakePropertyValue(
                                                                ConfigurationReportingPropery.LargeValueTypesOutOfRow,
                                                                 table.LargeValueTypesOutOfRow.ToString()
                                                                ),

                                                                ConfObjectConverter.MakePropertyValue(
                                                                ConfigurationReportingPropery.IsMemoryOptimized,
                                                                 table.IsMemoryOptimized.ToString()
                                                                ),
                                                         };

        return result;
    }


    /// <summary>
    /// Creates ConfRepObjectValue2 for Sql Glossary Objects
    /// </summary>
    /// <param name="sqlObject">SqlObject to convert</param>
    /// <param name="objectType">Database id in type</param>
    /// <returns>ConfRepObjectValue2</returns>
    public ConfRepObjectValue2 CreateSqlObjectValue(SqlObject sqlObject, int objectType, string computerName)
    {
        ConfRepComputerObject2 confRepObject = ConfObjectConverter.MakeConfObject(this._ComputerNameForObjects, this._shareEvaluationMethod);
        confRepObject.ObjectName = sqlObject.Name;
        confRepObject.ObjectPath = sqlObject.Path;
        confRepObject.ObjectType = SqlObjectTypeConverter.GetConfRepObjectType(sqlObject.SqlObjectType);
        confRepObject.ComputerName = computerName;

        ConfRepObjectValue2 result = new ConfRepObjectValue2(confRepObject, this.RetrieveSqlObjectProperties(sqlObject, objectType));

        return result;
    }

    /// <summary>
    /// Creates list of IConfRepObjectPropertiesValue for Sql Glossary Objects
    /// </summary>
    /// <param name="sqlObject">SqlObject to convert</param>
    /// <param name="objectType">Database id in type</param>
    /// <returns></returns>
    private IList<IConfRepObjectPropertyValue> RetrieveSqlObjectProperties(SqlObject sqlObject, int objectType)
    {
        List<IConfRepObjectPropertyValue> result = new List<IConfRepObjectPropertyValue>();

        result.AddRange(ConvertToPropertyValues(ConfigurationReportingPropery.Type, objectType));

        // Which extra property is emitted depends on SqlObjectType. UNKNOWN objects keep their raw
        // type code and description, because they have no enum name to report.
        switch (sqlObject.SqlObjectType)
        {
            // sql types with SOType... properties
            case (SqlObjectType.UNKNOWN):
                result.Add(ConfObjectConverter.MakePropertyValue(
                     ConfigurationReportingPropery.SOTypeCode,
                     sqlObject.SOTypeCode));

                result.Add(ConfObjectConverter.MakePropertyValue(
                     ConfigurationReportingPropery.SOTypeDesc,
                     sqlObject.SOTypeDesc));
                break;

            // sql types with SqlObjectType property only
            case (SqlObjectType.SQL_TRIGGER):
            case (SqlObjectType.CLR_TRIGGER):
            case (SqlObjectType.EXTENDED_STORED_PROCEDURE):
            case (SqlObjectType.SQL_STORED_PROCEDURE):
            case (SqlObjectType.CLR_STORED_PROCEDURE):
            case (SqlObjectType.REPLICATION_FILTER_PROCEDURE):
                // Triggers and procedures store their enum name under SqlTypeType, the same key
                // that CreateSqlTypeValue uses.
                result.Add(ConfObjectConverter.MakePropertyValue(
                    ConfigurationReportingPropery.SqlTypeType,
                    EnumConvertor.GetString(sqlObject.SqlObjectType)));
                break;

            case (SqlObjectType.CHECK_CONSTRAINT):
            case (SqlObjectType.DEFAULT_CONSTRAINT):
            case (SqlObjectType.FOREIGN_KEY_CONSTRAINT):
            case (SqlObjectType.PRIMARY_KEY_CONSTRAINT):
            case (SqlObjectType.UNIQUE_CONSTRAINT):
            case (SqlObjectType.EDGE_CONSTRAINT):
                result.Add(ConfObjectConverter.MakePropertyValue(
                    ConfigurationReportingPropery.SqlTypeType,
                    EnumConvertor.GetString(sqlObject.SqlObjectType)));
                break;

            // sql types with no additional properties
            case (SqlObjectType.AGGREGATE_FUNCTION):
            case (SqlObjectType.PLAN_GUIDE):
            case (SqlObjectType.RULE):
            case (SqlObjectType.SEQUENCE_OBJECT):
            case (SqlObjectType.VIEW):
            case (SqlObjectType.EXTERNAL_TABLE):
            default:
                break;
        }

        return result;
    }


    /// <summary>
    /// Creates ConfRepObjectValue2 for Column
    /// </summary>
    /// <param name="column">Column to convert</param>
    /// <param name="parentObjectType">Type of the object the column belongs to</param>
    /// <param name="objectType">Database id in type</param>
    /// <returns>ConfRepObjectValue2</returns>
    public ConfRepObjectValue2 CreateColumnValue(Column column, SqlObjectType parentObjectType, int objectType, string computerName)
    {
        ConfRepComputerObject2 confRepObject = ConfObjectConverter.MakeConfObject(this._ComputerNameForObjects, this._shareEvaluationMethod);
        confRepObject.ObjectName = column.Name;
        confRepObject.ObjectPath = column.Path;

        // The column's record type is chosen from its parent's kind. A parent not listed, such as
        // a scalar function, throws ArgumentOutOfRangeException, so a new parent kind needs a case
        // here.
        switch (parentObjectType)
        {
            case (SqlObjectType.VIEW):
                confRepObject.ObjectType = StringIds.ConfRepViewColumnType;
                break;

            case (SqlObjectType.INTERNAL_TABLE):
            case (SqlObjectType.TABLE_TYPE):
            case (SqlObjectType.SYSTEM_TABLE):
            case (SqlObjectType.USER_TABLE):
            case (SqlObjectType.EXTERNAL_TABLE):
                confRepObject.ObjectType = StringIds.ConfRepTableColumnType;
                break;

            case (SqlObjectType.SQL_INLINE_TABLE_VALUED_FUNCTION):
            case (SqlObjectType.CLR_TABLE_VALUED_FUNCTION):
            case (SqlObjectType.SQL_TABLE_VALUED_FUNCTION):
                confRepObject.ObjectType = StringIds.ConfRepFunctionColumnType;
                break;

            default:
                throw new ArgumentOutOfRangeException("parentObjectType", parentObjectType, null);
        }


        confRepObject.ComputerName = computerName;

        ConfRepObjectValue2 result = new ConfRepObjectValue2(confRepObject, RetrieveColumnProperties(column, objectType));

        return result;
    }

    /// <summary>
    /// Creates list of IConfRepObjectPropertiesValue for Column
    /// </summary>
    /// <param name="column">Column to convert</param>
    /// <param name="objectType">Database id in type</param>
    /// <returns>list of IConfRepObjectPropertiesValue for Column</returns>
    private IList<IConfRepObjectPropertyValue> RetrieveColumnProperties(Column column, int objectType)
    {
        IList<IConfRepObjectPropertyValue> result = new List<IConfRepObjectPropertyValue>();

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.Type,
            PropFormatter.IntegerToDecimalString(objectType)));

        return result;
    }

    /// <summary>
    /// Creates ConfRepObjectValue2 for Index
    /// </summary>
    /// <param name="index">Index to convert</param>
    /// <param name="parentObjectType">Type of the object the index belongs to</param>
    /// <param name="indexType">Type of an index</param>
    /// <param name="objectType">Database id in type</param>
    /// <returns>ConfRepObjectValue2</returns>
    public ConfRepObjectValue2 CreateIndexValue(Index index,
        SqlObjectType parentObjectType, int indexType, int objectType, string computerName)
    {
        ConfRepComputerObject2 confRepObject = ConfObjectConverter.MakeConfObject(this._ComputerNameForObjects, this._shareEvaluationMethod);
        confRepObject.ObjectName = index.Name;
        // Indexes carry no path, so name plus parent-derived type is all that identifies them in
        // the record header.
        confRepObject.ObjectPath = null;

        // Index record types follow the same parent grouping as columns. Triggers, unique
        // constraints and procedures are listed with default so that they throw as well.
        switch (parentObjectType)
        {
            case (SqlObjectType.VIEW):
                confRepObject.ObjectType = StringIds.ConfRepViewIndexType;
                break;

            case (SqlObjectType.SQL_INLINE_TABLE_VALUED_FUNCTION):
            case (SqlObjectType.CLR_TABLE_VALUED_FUNCTION):
            case (SqlObjectType.SQL_TABLE_VALUED_FUNCTION):
                confRepObject.ObjectType = StringIds.ConfRepFunctionIndexType;
                break;


            case (SqlObjectType.INTERNAL_TABLE):
            case (SqlObjectType.TABLE_TYPE):
            case (SqlObjectType.SYSTEM_TABLE):
            case (SqlObjectType.USER_TABLE):
            case (SqlObjectType.EXTERNAL_TABLE):
                
                confRepObject.ObjectType = StringIds.ConfRepTableIndexType;
                break;

            case (SqlObjectType.SQL_TRIGGER):
            case (SqlObjectType.UNIQUE_CONSTRAINT):
            case (SqlObjectType.EXTENDED_STORED_PROCEDURE):
            default:
                throw new ArgumentOutOfRangeException("parentObjectType", parentObjectType, null);
        }


        confRepObject.ComputerName = computerName;
   
        ConfRepObjectValue2 result = new ConfRepObjectValue2(
            confRepObject,
            RetrieveIndexProperties(index, objectType, indexType));

        return result;
    }

    /// <summary>
    /// Creates list of IConfRepObjectPropertiesValue for Index
    /// </summary>
    /// <param name="index">Index to convert</param>
    /// <param name="objectType">Database id in type</param>
    /// <param name="indexType">Type of an index</param>
    /// <returns></returns>
    private IList<IConfRepObjectPropertyValue> RetrieveIndexProperties(Index index, int objectType, int indexType)
    {
        IList<IConfRepObjectPropertyValue> result = new List<IConfRepObjectPropertyValue>();

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.Type,
            PropFormatter.IntegerToDecimalString(objectType)));

        // IndexType is the integer passed in by the caller, while IndexKind is the enum name taken
        // from the index itself. The two are independent and may disagree.
        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.IndexType,
            PropFormatter.IntegerToDecimalString(indexType)));

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.IndexKind,
            EnumConvertor.GetString(index.IndexType)));

        return result;
    }

    /// <summary>
    /// Converts <see cref="DbPrincipal.AuthenticationType" /> with given <paramref name="principalType" /> considering <paramref name="isExternal" /> to not nullable value.
    /// </summary>
    /// <param name="authType">
    ///     If not <c>null</c> returns it. Otherwise tries to deduce <see cref="DbPrincipalAuthType" /> using
    ///     <paramref name="principalType" /> and <paramref name="isExternal" />.
    /// </param>
    /// <param name="principalType">Principal type.</param>
    /// <param name="isExternal">Indicates whether database is external.</param>
    /// <returns>Not <c>null</c> <see cref="DbPrincipalAuthType" />.</returns>
    /// <exception cref="ArgumentOutOfRangeException">
    ///     <paramref name="authType" /> is <c>null</c> and <paramref name="principalType" /> is an external user,
    ///     a database role or unknown.
    /// </exception>
    internal static DbPrincipalAuthType ResolveAuthType(DbPrincipalAuthType? authType, DbPrincipalType principalType, bool isExternal)
    {
        // If its is nullable it will give the result
        if (authType != null)
        {
            return authType.Value;
        }

        // If its Null it will deduce the result from other properties
        switch (principalType)
        {
            case DbPrincipalType.CERTIFICATE_MAPPED_USER:
            case DbPrincipalType.ASYMMETRIC_KEY_MAPPED_USER:
                return DbPrincipalAuthType.NONE;

            case DbPrincipalType.WINDOWS_GROUP:
            case DbPrincipalType.WINDOWS_USER:
                return DbPrincipalAuthType.WINDOWS;

            case DbPrincipalType.SQL_USER:
                // A SQL user with no stored type is treated as instance-authenticated when the
                // database is external, and otherwise as having no authentication.
                if (isExternal)
                {
                    return DbPrincipalAuthType.INSTANCE;
                }

                return DbPrincipalAuthType.NONE;

            // External users and database roles cannot be deduced, so a null authentication type
            // for them throws.
            case DbPrincipalType.EXTERNAL_USER:
            case DbPrincipalType.DATABASE_ROLE:
            default:
                throw new ArgumentOutOfRangeException(Strings.CONF_REP_USER_PARAMS_COMBINATION_NOT_EXPECT, principalType, null);
        }
    }

    /// <summary>
    /// Creates ConfRepObjectValue2 for User
    /// </summary>
    /// <param name="user">User to convert</param>
    /// <param name="sid">Sid of user</param>
    /// <param name="isDbExtern">Value indicating if user is contained or not relative to Database object</param>
    /// <param name="objectType">Database id in type</param>
    /// <returns>ConfRepObjectValue2</returns>
    public ConfRepObjectValue2 CreateUserValue(User user,
        SecurityIdentifier sid, bool isDbExtern, int objectType, string computerName)
    {
        ConfRepComputerObject2 confRepObject = ConfObjectConverter.MakeConfObject(this._ComputerNameForObjects, this._shareEvaluationMethod);
        confRepObject.ObjectName = user.Name;
        confRepObject.ObjectPath = user.Path;

        // The authentication type is resolved before the switch so that users with a null value
        // are classified by the rules in ResolveAuthType. The resolve call itself throws for
        // external users and roles.
        DbPrincipalAuthType authenticationType = ResolveAuthType(user.AuthenticationType, user.UserType, isDbExtern);

        switch (user.UserType)
        {
            case (DbPrincipalType.SQL_USER):

                // For SQL users each resolved type maps to one record type: DATABASE means
                // contained, INSTANCE means login-mapped, NONE means server-level. WINDOWS is
                // rejected for SQL users.
                if (authenticationType == DbPrincipalAuthType.DATABASE)
                {
                    confRepObject.ObjectType = StringIds.ConfRepDbUserDboContainedType;
                }
                else if (authenticationType == DbPrincipalAuthType.INSTANCE)
                {
                    confRepObject.ObjectType = StringIds.ConfRepDbUserDboType;
                }
                else if (authenticationType == DbPrincipalAuthType.NONE)
                {
                    confRepObject.ObjectType = StringIds.ConfRepDbServerLevelUserType;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("user", authenticationType, String.Format(String.Format(Strings.CONF_REP_USER_PARAMS_COMBINATION_NOT_EXPECT, user.UserType, user.AuthenticationType)));
                }
                break;

            case (DbPrincipalType.WINDOWS_GROUP):
            case (DbPrincipalType.WINDOWS_USER):
                
                // Windows users and groups are accepted only with WINDOWS authentication. Any
                // other stored value throws.
                if (authenticationType == DbPrincipalAuthType.WINDOWS)
                {
                    confRepObject.ObjectType = StringIds.ConfRepDbWindowsLevelUserType;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("user", authenticationType, String.Format(String.Format(Strings.CONF_REP_USER_PARAMS_COMBINATION_NOT_EXPECT, user.UserType, user.AuthenticationType)));
                }
                break;

            case (DbPrincipalType.CERTIFICATE_MAPPED_USER):
                // Certificate- and key-mapped users must resolve to NONE. A stored non-NONE value
                // throws even though deduction would give NONE.
                if (authenticationType == DbPrincipalAuthType.NONE)
                {
                    confRepObject.ObjectType = StringIds.ConfRepCertificateMappedDbUserType;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("user", authenticationType, String.Format(String.Format(Strings.CONF_REP_USER_PARAMS_COMBINATION_NOT_EXPECT, user.UserType, user.AuthenticationType)));
                }
                break;

            case (DbPrincipalType.ASYMMETRIC_KEY_MAPPED_USER):
                if (authenticationType == DbPrincipalAuthType.NONE)
                {
                    confRepObject.ObjectType = StringIds.ConfRepAsymmetricMappedDbUserType;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("user", authenticationType, String.Format(String.Format(Strings.CONF_REP_USER_PARAMS_COMBINATION_NOT_EXPECT, user.UserType, user.AuthenticationType)));
                }
                break;

            case (DbPrincipalType.EXTERNAL_USER):
            case (DbPrincipalType.DATABASE_ROLE):
            default:
                throw new ArgumentOutOfRangeException("user", user.UserType, user.AuthenticationType.ToString());
        }

        // A fresh GUID is made on every call, so converting the same user twice yields two
        // different ObjectGUIDs. Nothing downstream can match records by this GUID across runs.
        confRepObject.ObjectGUID = Guid.NewGuid().ToString();
        confRepObject.ComputerName = computerName;
      
        ConfRepObjectValue2 result = new ConfRepObjectValue2(confRepObject, RetriveUserProperties(user, sid, objectType));

        return result;
    }

    /// <summary>
    /// Creates list of IConfRepPropertiesValue for User
    /// </summary>
    /// <param name="user">User to convert</param>
    /// <param name="sid">Sid of user</param>
    /// <param name="objectType">Database id in type</param>
    /// <returns></returns>
    private IList<IConfRepObjectPropertyValue> RetriveUserProperties(User user,
        SecurityIdentifier sid, int objectType)
    {
        IList<IConfRepObjectPropertyValue> result = new List<IConfRepObjectPropertyValue>();

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.Type,
            PropFormatter.IntegerToDecimalString(objectType)));


        // The textual Sid is omitted when null or empty. The SecurityIdentifier below is added
        // independently, so a user can carry either, both or neither.
        if (!string.IsNullOrEmpty(user.Sid))
        {
            result.Add(ConfObjectConverter.MakePropertyValue(
                ConfigurationReportingPropery.Sid,
                user.Sid));
        }

        if (sid != null)
        {
            result.Add(ConfObjectConverter.MakePropertyValue(
                ConfigurationReportingPropery.SecurityIdentifier,
                sid.Value));
        }


        return result;
    }

    /// <summary>
    /// Creates ConfRepObjectValue2 for ApplicationRole
    /// </summary>
    /// <param name="role">ApplicationRole to convert</param>
    /// <param name="objectType">Database id in type</param>
    /// <returns></returns>
    public ConfRepObjectValue2 CreateApplicationRoleValue(ApplicationRole role, int objectType, string computerName)
    {
        ConfRepComputerObject2 confRepObject = ConfObjectConverter.MakeConfObject(this._ComputerNameForObjects, this._shareEvaluationMethod);
        confRepObject.ObjectName = role.Name;
        confRepObject.ObjectPath = role.Path;
        confRepObject.ObjectType = StringIds.ConfRepDbApplicationRoleType;
        // Application roles, like users and roles, get a new GUID on every conversion.
        confRepObject.ObjectGUID = Guid.NewGuid().ToString();
        confRepObject.ComputerName = computerName;

        ConfRepObjectValue2 result = new ConfRepObjectValue2(confRepObject, RetriveUserProperties(role, objectType));

        return result;
    }

    /// <summary>
    /// Creates list of IConfRepObjectPropertiesValue for ApplicationRole
    /// </summary>
    /// <param name="role">ApplicationRole to convert</param>
    /// <param name="objectType">Database id in type</param>
    /// <returns></returns>
    private IList<IConfRepObjectPropertyValue> RetriveUserProperties(ApplicationRole role, int objectType)
    {

        IList<IConfRepObjectPropertyValue> result = new List<IConfRepObjectPropertyValue>();

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.Type,
            PropFormatter.IntegerToDecimalString(objectType)));

        // Unlike for users, the application role's Sid is added without a null or empty check.
        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.Sid,
            role.Sid));

        return result;
    }

    /// <summary>
    /// Creates ConfRepObjectValue2 for the fixed role extension of a Role
    /// </summary>
    /// <param name="role">Role to convert</param>
    /// <param name="isFixedRole"></param>
    /// <param name="objectType">Database id in type</param>
    /// <returns></returns>
    public ConfRepObjectValue2 CreateRoleValueCopy(Role role, bool isFixedRole, int objectType, string computerName)
    {
        // The fixed-role extension starts from the full role record and then overrides the header.
        // Its property list is the same list CreateRoleValue built, with ExtensionType appended
        // last.
        ConfRepObjectValue2 result = CreateRoleValue(role, isFixedRole, objectType, computerName);
        // Appending to the name keeps the extension distinguishable from the role record made for
        // the same role, e.g. "db_owner" becomes "db_owner (Fixed)".
        result.ConfRepObject.ObjectName += " (Fixed)";
        result.ConfRepObject.ObjectPath = null;
        // A separate GUID is required because the copy would otherwise share the GUID of the role
        // record it was built from.
        result.ConfRepObject.ObjectGUID = Guid.NewGuid().ToString();
        result.ConfRepObject.ObjectType = StringIds.ConfRepDbFixedRoleExtensionType;
        // Extension type 6 is fixed for this record kind. CreateNamedValue instead derives the
        // value from the NamedObject enum.
        result.PropertyValues.Add(ConfObjectConverter.MakePropertyValue(ConfigurationReportingPropery.ExtensionType, PropFormatter.IntegerToDecimalString(6)));
        return result;
    }

    /// <summary>
    /// Creates ConfRepObjectValue2 for Role
    /// </summary>
    /// <param name="role">Role to convert</param>
    /// <param name="isFixedRole"></param>
    /// <param name="objectType">Database id in type</param>
    /// <returns></returns>
    public ConfRepObjectValue2 CreateRoleValue(Role role, bool isFixedRole, int objectType, String computerName)
    {
        ConfRepComputerObject2 confRepObject = ConfObjectConverter.MakeConfObject(this._ComputerNameForObjects, this._shareEvaluationMethod);
        confRepObject.ObjectName = role.Name;
        confRepObject.ObjectPath = role.Path;
        confRepObject.ObjectType = StringIds.ConfRepDbRoleType;
        confRepObject.ObjectGUID = Guid.NewGuid().ToString();
        confRepObject.ComputerName = computerName;

        ConfRepObjectValue2 result = new ConfRepObjectValue2(confRepObject, this.RetriveUserProperties(role, isFixedRole, objectType));

        return result;
    }

    /// <summary>
    /// Creates list of IConfRepObjectPropertiesValue for Role
    /// </summary>
    /// <param name="role">Role to convert</param>
    /// <param name="isFixedRole"></param>
    /// <param name="objectType">Database id in type</param>
    /// <returns></returns>
    private IList<IConfRepObjectPropertyValue> RetriveUserProperties(Role role, bool isFixedRole, int objectType)
    {
        IList<IConfRepObjectPropertyValue> result = new List<IConfRepObjectPropertyValue>()
                                                        {
                                                            ConfObjectConverter.MakePropertyValue(
                                                                ConfigurationReportingPropery.Type,
                                                                PropFormatter.IntegerToDecimalString(objectType)),

                                                            ConfObjectConverter.MakePropertyValue(
                                                                ConfigurationReportingPropery.IsFixedRole,
                                                                role.IsFixedRole.ToString()),

                                                            ConfObjectConverter.MakePropertyValue(
                                                                ConfigurationReportingPropery.IsLocalRoleMember,
                                                                isFixedRole.ToString()),
                                                        };

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.Sid,
            role.Sid));

        return result;
    }

    /// <summary>
    /// Creates ConfRepObjectValue2 for a named object
    /// </summary>
    /// <param name="namedObject">Kind of the named object</param>
    /// <param name="name">Name of the object</param>
    /// <param name="objectType">Database id in type</param>
    /// <returns></returns>
    public ConfRepObjectValue2 CreateNamedValue(NamedObject namedObject, string name, int objectType, string computerName)
    {
        ConfRepComputerObject2 confRepObject = ConfObjectConverter.MakeConfObject(this._ComputerNameForObjects, this._shareEvaluationMethod);
        confRepObject.ObjectName = name;
        confRepObject.ObjectPath = null;
        // Named objects share the fixed-role extension record type. They are told apart only by
        // the ExtensionType property added below.
        confRepObject.ObjectType = StringIds.ConfRepDbFixedRoleExtensionType;
        confRepObject.ObjectGUID = Guid.NewGuid().ToString();
        confRepObject.ComputerName = computerName;

        ConfRepObjectValue2 result = new ConfRepObjectValue2(confRepObject, RetrieveNamedObjectProperties(namedObject, objectType));

        return result;
    }

    /// <summary>
    /// Creates list of IConfRepObjectPropertiesValue for a named object
    /// </summary>
    /// <param name="namedObject">Kind of the named object</param>
    /// <param name="objectType">Database id in type</param>
    /// <returns></returns>
    private IList<IConfRepObjectPropertyValue> RetrieveNamedObjectProperties(NamedObject namedObject, int objectType)
    {
        IList<IConfRepObjectPropertyValue> result = new List<IConfRepObjectPropertyValue>();

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.Type,
            PropFormatter.IntegerToDecimalString(objectType)));

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.ExtensionType,
            PropFormatter.IntegerToDecimalString((int)namedObject)));

        return result;
    }

    /// <summary>
    /// Creates ConfRepObjectValue2 for a server option
    /// </summary>
    /// <param name="settings">Option settings to convert</param>
    /// <param name="objectType">Database id in type</param>
    /// <returns></returns>
    public ConfRepObjectValue2 CreateOptionValue(SettingsSource settings, int objectType, string computerName)
    {
        ConfRepComputerObject2 confRepObject = ConfObjectConverter.MakeConfObject(this._ComputerNameForObjects, this._shareEvaluationMethod);
        confRepObject.ObjectName = null;
        confRepObject.ObjectPath = null;
        confRepObject.ObjectType = StringIds.ConfRepServerOptionType;
        confRepObject.ComputerName = computerName;

        ConfRepObjectValue2 result = new ConfRepObjectValue2(confRepObject, RetrieveOptionProperties(settings, objectType));

        return result;
    }

    /// <summary>
    /// Creates list of IConfRepObjectPropertiesValue for a server option
    /// </summary>
    /// <param name="settings">Option settings to convert</param>
    /// <param name="objectType">Database id in type</param>
    /// <returns></returns>
    private IList<IConfRepObjectPropertyValue> RetrieveOptionProperties(SettingsSource settings, int objectType)
    {
        IList<IConfRepObjectPropertyValue> result = new List<IConfRepObjectPropertyValue>();

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.Type,
            PropFormatter.IntegerToDecimalString(objectType)));

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.OptionId,
            PropFormatter.IntegerToDecimalString(settings.GetOptionId())));

        // Configured, run and default values are each written through ToPropertyString, so all
        // three share one textual format and can be compared as strings.
        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.ConfiguredValue,
            settings.GetConfiguredValue().ToPropertyString()));

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.RunValue,
            settings.GetRunValue().ToPropertyString()));

        result.Add(ConfObjectConverter.MakePropertyValue(
            ConfigurationReportingPropery.DefaultValue,
            settings.GetDefaultValue().ToPropertyString()));

        return result;
    }

    /// <summary>
    /// Creates ConfRepObjectValue2 for a permission target
    /// </summary>
    /// <param name="target">Permission target to convert</param>
    /// <param name="targetId">Optional id of the target</param>
    /// <param name="objectType">Database id in type</param>
    /// <returns></returns>
    public ConfRepObjectValue2 CreateKeyedValue(SecurableTarget target, int? targetId, int objectType, string computerName)
    {
        ConfRepComputerObject2 confRepObject = ConfObjectConverter.MakeConfObject(this._ComputerNameForObjects, this._shareEvaluationMethod);
        confRepObject.ObjectName = null;
        confRepObject.ObjectPath = null;
        // The record type is the permission class name of the target, so one builder covers every
        // securable target kind.
        confRepObject.ObjectType = PermissionClassNames.GetPermissionName(target);
        confRepObject.ComputerName = computerName;

        List<IConfRepObjectPropertyValue> properties = new List<IConfRepObjectPropertyValue>(
            ConvertToPropertyValues(ConfigurationReportingPropery.Type, objectType));
        properties.AddRange(RetrieveKeyedProperties(targetId));

        ConfRepObjectValue2 result = new ConfRepObjectValue2(confRepObject, properties);

        return result;
    }

    /// <summary>
    /// Creates list of IConfRepObjectPropertiesValue for a permission target
    /// </summary>
    /// <param name="targetId">Optional id of the target</param>
    /// <returns></returns>
    private IList<IConfRepObjectPropertyValue> RetrieveKeyedProperties(int? targetId)
    {
        IList<IConfRepObjectPropertyValue> result = new List<IConfRepObjectPropertyValue>();

        // Without a target id this list is empty; the caller adds Type ahead of it.
        if (targetId.HasValue)
        {
            result.Add(ConfObjectConverter.MakePropertyValue(
                ConfigurationReportingPropery.TargetId,
                PropFormatter.IntegerToDecimalString(targetId.Value)));
        }

        return result;
    }

    #endregion
}
