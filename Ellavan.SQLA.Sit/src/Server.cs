/*
 * Two loaders, each supplying a command, a consumer and a row reader to its base class.
 * ServiceLoader turns the rows of one database's command into Service objects, and DatabaseLoader
 * turns server-level rows into Database objects. For each database, ReadObject maps the state,
 * user-access and containment codes, then runs the traced acceptability check. Only for accepted
 * databases does it query the owner id and size with further commands. ShouldRaise applies the
 * same checks without tracing, so a database whose detail load failed is also rejected.
 */
using System;
using System.Globalization;
using System.Data;
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;

/// <summary>
/// Works on the one database held in DbObject; that database's MajorId is passed along with each
/// service row.
/// </summary>
internal class ServiceLoader : ObjectLoaderBase<Service>, DatabaseCollector, IDbLoadable
{
  public override SitObjectType ObjectKind => SitObjectType.Service;

  protected override IDbCommand CreateCommand()
  {
    return this.Database.CreateEntityConnectionCommand(this.DbObject.Name);
  }

  protected override IDisposableConsumer<Service> CreateConsumer()
  {
    return this.Writer.GetServiceConsumer();
  }

  protected override Service ReadObject(IDataReader reader)
  {
    var service = new Service();
    SecurityLoader.LoadDatabaseObject(service, "Server/Service", reader, this.DbObject.MajorId);
    // The path starts with the owning database's name, then the prefixed parts, ending with the
    // service's own name.
    service.Path = SecurityLoader.JoinPrefixedParts(this.DbObject.Name, new String[] { FormatStrings.alm(1048354249), "Services", service.Name });

    return service;
  }
}


internal class DatabaseLoader : CollectorBase<Database>, ServerCollector, IDbLoadable
{
  public override SitObjectType ObjectKind => SitObjectType.Database;

  protected override IDbCommand CreateCommand()
  {
    return this.Database.CreateDataBaseConnectionCommand();
  }

  protected override IDisposableConsumer<Database> CreateConsumer()
  {
    return this.Writer.GetDatabasesConsumer();
  }

  protected override Database ReadObject(IDataReader reader)
  {
    var db = new Database();

    SecurityLoader.LoadServerObject(db, "Server/Database", reader);
    // Databases sit directly under the "Server" part of the path.
    db.Path = SecurityLoader.JoinParts(new String[] { "Server", db.Name });
    db.State = GetDbState(SqlHelper.GetValue<Byte>(reader, "state"));
    db.UserAccess = GetDbUserAccess(SqlHelper.GetValue<Byte>(reader, "user_access"));
    db.IsAutoShrink = SqlHelper.GetValue<Boolean>(reader, "is_auto_shrink_on");
    db.IsReadOnly = SqlHelper.GetValue<Boolean>(reader, "is_read_only");
    db.IsEncrypted = SqlHelper.GetValue<Boolean>(reader, "is_encrypted");
    db.SourceDatabaseId = SqlHelper.GetValue<Int32?>(reader, "source_database_id");

    // Containment and replica_id are read only from Version11 on. Older servers get null
    // containment and IsAg false, so the availability-group check never rejects them.
    if (this.ServerVersion >= SqlServerVersions.Version11)
    {
      db.Containment = GetContainment(SqlHelper.GetValue<Byte>(reader, "containment"));
      // Any replica_id at all marks the database as part of an availability group.
      db.IsAg = SqlHelper.GetValue<Guid?>(reader, "replica_id") != null;
    }
    else
    {
      db.Containment = null;
      db.IsAg = false;
    }

    // The traced check runs here so each rejected database is reported once, and owner id and size
    // are loaded only for accepted ones. A failed load sets IsInvalid, which ShouldRaise then
    // rejects.
    if (IsDatabaseAcceptable(db, true))
      BuildDatabaseDetail(db);

    return db;
  }

  protected override Boolean ShouldRaise(Database db)
  {
    // Same rules without tracing, since ReadObject has already reported the reason.
    return IsDatabaseAcceptable(db, false);
  }

  /// <summary>
  /// Only ONLINE passes IsDatabaseAcceptable; every other mapped state is kept on the object but
  /// rejected.
  /// </summary>
  private DbState GetDbState(Byte state)
  {
    switch (state)
    {
      case (Byte)0: return DbState.ONLINE;
      case (Byte)1: return DbState.RESTORING;
      case (Byte)2: return DbState.RECOVERING;
      case (Byte)3: return DbState.RECOVERY_PENDING;
      case (Byte)4: return DbState.SUSPECT;
      case (Byte)5: return DbState.EMERGENCY;
      case (Byte)6: return DbState.OFFLINE;
      case (Byte)7: return DbState.COPYING;
      case (Byte)10: return DbState.OFFLINE_SECONDARY;


      // Codes 8 and 9 and anything above 10 have no mapping and throw out of ReadObject.
      default: throw new InvalidCastException(string.Format(ErrorMessages.UnsupportedCast, state, "state"));
    }


  }

  /// <summary>
  /// SINGLE_USER is rejected by IsDatabaseAcceptable, while RESTRICTED_USER and MULTI_USER pass.
  /// </summary>
  private DbUserAccess GetDbUserAccess(Byte user_access)
  {
    switch (user_access)
    {
      case (Byte)0: return DbUserAccess.MULTI_USER;
      case (Byte)1: return DbUserAccess.SINGLE_USER;
      case (Byte)2: return DbUserAccess.RESTRICTED_USER;

      default: throw new InvalidCastException(string.Format(ErrorMessages.UnsupportedCast, user_access, "user_access"));
    }
  }

  /// <summary>
  /// Called only on Version11 and later; any code other than 0 or 1 throws out of ReadObject.
  /// </summary>
  private Containment GetContainment(Byte containment)
  {
    if (containment == (Byte)0)
      return Containment.NONE;
    else if (containment == (Byte)1)
      return Containment.PARTIAL;

    throw new InvalidCastException(string.Format(ErrorMessages.UnsupportedCast, containment, "containment"));
  }

  /// <summary>
  /// Checks run in a fixed order and stop at the first failure, so a database that is both offline
  /// and single-user is reported only as not online.
  /// </summary>
  private Boolean IsDatabaseAcceptable(Database db, Boolean trace)
  {
    if (db.State != DbState.ONLINE)
    {
      if (trace)
        this.Logger.TraceWarning(string.Format(ErrorMessages.DatabaseIsNotOnline, db.Name, db.State));

      return false;
    }

    if (db.UserAccess == DbUserAccess.SINGLE_USER)
    {
      if (trace)
        this.Logger.TraceWarning(string.Format(ErrorMessages.DatabaseIsInSingleUser, db.Name, db.UserAccess));

      return false;
    }

    if (db.IsAg)
    {
      if (trace)
        this.Logger.TraceWarning(string.Format(ErrorMessages.DatabaseIsInAvalabilityGroup, db.Name, db.IsAg));

      return false;
    }

    // During ReadObject's call this is normally still false, because BuildDatabaseDetail sets it
    // afterwards; it takes effect in the later ShouldRaise call.
    if (db.IsInvalid)
    {
      if (trace)
        this.Logger.TraceWarning(string.Format(ErrorMessages.DatabaseIsInvalid, db.Name, db.IsInvalid));

      return false;
    }

    return true;
  }


  /// <summary>
  /// Cancellation is rethrown so that stopping the load is not recorded as an invalid database. Any
  /// other failure marks the database invalid. If LoadDboId succeeds and LoadSize fails, DboId
  /// stays set but the database is still rejected.
  /// </summary>
  private void BuildDatabaseDetail(Database db)
  {
    try
    {
      LoadDboId(db);
      LoadSize(db);
    }
    catch (System.OperationCanceledException)
    {
      throw;
    }
    catch (Exception e)
    {
      db.IsInvalid = true;
      this.Logger.TraceWarning(string.Format(ErrorMessages.CannotBuildDatabaseInfo, db.Name, e));
      return;
    }
  }

  /// <summary>
  /// Each row overwrites DboId, so the last row wins; no rows leave it unchanged. Cancellation is
  /// checked once per row.
  /// </summary>
  private void LoadDboId(Database db)
  {
    using (var cmd = this.Database.CreateDatabaseDBOIDCommand(db.Name))
    using (var reader = cmd.ExecuteReader(CommandBehavior.Default))
    {
      while (reader.Read())
      {
        this.Cancellation.ThrowIfCancellationRequested();

        db.DboId = SqlHelper.GetValue<Int32>(reader, ErrorMessages.DboId_QueryColumnName);
      }
    }
  }

  /// <summary>
  /// The size text has its suffix removed and is parsed as megabytes in the invariant culture, then
  /// converted to bytes. E.g. 12.5 gives 12.5 * 1048576 = 13107200. A parse failure reaches
  /// BuildDatabaseDetail and marks the database invalid.
  /// </summary>
  private void LoadSize(Database db)
  {
    using (var cmd = this.Database.CreateDatabaseSizeCommand(db.Name))
    using (var reader = cmd.ExecuteReader(CommandBehavior.Default))
    {
      while (reader.Read())
      {
        this.Cancellation.ThrowIfCancellationRequested();

        Single sizeInMB = Single.Parse(SqlHelper.GetValue<String>(reader, ErrorMessages.DatabaseSize_ColumnName).Replace(ErrorMessages.DatabaseSize_RemoveSuffixString, String.Empty), CultureInfo.InvariantCulture);
        db.Size = Convert.ToInt64(sizeInMB * 1024 * 1024);
      }
    }
  }
}
