/*
 * Reads SQL Server security metadata (database and server permissions, logins and certificates)
 * from data reader rows into object-model items. Each reader overrides the same hooks: ObjectKind,
 * a command from Database, a consumer from Writer, a per-row ReadObject mapping, and for the
 * permission readers an IsExcluded test. BufferedImpersonatedEnumerator stands apart. It wraps
 * another enumerator so that every pull from it, and its Reset and Dispose, runs inside an
 * impersonation context. Pulls happen in batches of up to 100 items, so most MoveNext calls are
 * served from a queue without impersonating.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Ellavan.Common.Sit.Impersonation;
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;

/// <summary>
/// Maps each row of the database's permission list to a Permission whose securable is identified by
/// major id, minor id and a type decoded from the class byte.
/// </summary>
internal class DatabasePermissionReader : ObjectLoaderBase<Permission>, DatabaseCollector, IDbLoadable
{
    #region Abstract methods implementations

    public override SitObjectType ObjectKind => SitObjectType.DatabasePermission;

    protected override IDbCommand CreateCommand()
    {
        return Database.BuildGetAllDatabasePermissionsCmd(DbObject.Name);
    }

    protected override IDisposableConsumer<Permission> CreateConsumer()
    {
        return Writer.GetPermissionConsumer();
    }

    protected override Permission ReadObject(IDataReader dr)
    {
        var permission = new Permission();
        // A major_id of 0 is replaced by the current database's MajorId, so a row with 0 in a
        // database whose MajorId is 7 is stored with MajorId 7; any nonzero value is kept as read.
        int majorId = SqlHelper.GetValue<int>(dr, "major_id");
        if (majorId == 0)
        {
            majorId = DbObject.MajorId;
        }

        permission.Object = new SecurableObjectId
        {
            MajorId = majorId,
            MinorId = SqlHelper.GetValue<int>(dr, "minor_id"),
            Type = GetSecObjType(SqlHelper.GetValue<byte>(dr, "class"))
        };

        // Grantee and Grantor hold principal ids as read, not resolved principals.
        permission.Grantee = SqlHelper.GetValue<int>(dr, "grantee_principal_id");
        permission.Grantor = SqlHelper.GetValue<int>(dr, "grantor_principal_id");
        permission.PermType = SqlHelper.GetValue<string>(dr, "type");
        permission.Name = SqlHelper.GetValue<string>(dr, "permission_name");
        permission.State = SecurityLoader.ToPermissionState(SqlHelper.GetValue<string>(dr, "state_desc"));

        return permission;
    }

    /// <summary>
    /// A permission is dropped when SecurityFilter.IsIn reports its securable, so the filter lists
    /// what to leave out.
    /// </summary>
    protected override bool IsExcluded(Permission obj)
    {
        return SecurityFilter.IsIn(obj.Object);
    }

    /// <summary>
    /// Class bytes not matched below, such as 2 or 7, become Unknown instead of throwing, so such
    /// rows are still read.
    /// </summary>
    private SecurableObjectType GetSecObjType(byte objClass)
    {
        switch (objClass)
        {
            case 0:
                return SecurableObjectType.Database;
            case 1:
                return SecurableObjectType.ObjectOrColumn;
            case 3:
                return SecurableObjectType.Schema;
            case 4:
                return SecurableObjectType.DatabasePrincipal;
            case 5:
                return SecurableObjectType.Assembly;
            case 6:
                return SecurableObjectType.Type;
            case 10:
                return SecurableObjectType.XmlSchemaCollection;
            case 15:
                return SecurableObjectType.MessageType;
            case 16:
                return SecurableObjectType.Contract;
            case 17:
                return SecurableObjectType.Service;
            case 18:
                return SecurableObjectType.RemoteServiceBinding;
            case 19:
                return SecurableObjectType.Route;
            case 23:
                return SecurableObjectType.FullTextCatalog;
            case 24:
                return SecurableObjectType.SymmetricKey;
            case 25:
                return SecurableObjectType.Certificate;
            case 26:
                return SecurableObjectType.AsymmetricKey;
            default:
                return SecurableObjectType.Unknown;
        }
    }

    #endregion
}

/// <summary>
/// Wraps an enumerator so that reading from it happens under impersonation, fetching ahead in
/// batches and handing items out from a queue.
/// </summary>
internal sealed class BufferedImpersonatedEnumerator<T> : IEnumerator<T>
{
    #region Constructors

    /// <summary>
    /// Both arguments are required. The token provider is called afresh each time impersonation
    /// begins, once per batch and once per Reset or Dispose.
    /// </summary>
    public BufferedImpersonatedEnumerator(IEnumerator<T> underlyingEnumerator, Func<ImpersonationToken> impersonationTokenProvider)
    {
        if (underlyingEnumerator == null)
            throw new ArgumentNullException(nameof(underlyingEnumerator));

        if (impersonationTokenProvider == null)
            throw new ArgumentNullException(nameof(impersonationTokenProvider));

        _underlyingEnumerator = underlyingEnumerator;
        _impersonationTokenProvider = impersonationTokenProvider;
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Starts impersonation with the token from the provider
    /// </summary>
    protected ImpersonationContext BeginImpersonation()
    {
        return new ImpersonationContext(_impersonationTokenProvider());
    }

    #endregion

    #region Implementation of IEnumerator

    public T Current => _current;
    object System.Collections.IEnumerator.Current => Current;

    /// <summary>
    /// With 250 underlying items, the first call fetches 100 under impersonation and returns the
    /// first, and the next 99 calls only dequeue. Later fetches take 100 and then 50. While
    /// fetching the last 50, the underlying MoveNext returns false and _canMove becomes false. Once
    /// the queue drains, the next call returns false without impersonating again.
    /// </summary>
    public bool MoveNext()
    {
        bool moved;

        // Buffered items are served before any new fetch, so the underlying enumerator is touched
        // only when the queue is empty.
        if (_buffer.Any())
        {
            _current = _buffer.Dequeue();
            return true;
        }

        // Once the underlying enumerator has reported its end, it is not asked again and Current
        // is reset to default.
        if (!_canMove)
        {
            _current = default(T);
            return false;
        }

        // The context is disposed when the using block ends, so impersonation covers only the
        // fetch loop and not the caller's use of the items.
        using (BeginImpersonation())
        {
            do
            {
                moved = _underlyingEnumerator.MoveNext();
                // _canMove mirrors the last underlying result, so a false here stops every later
                // fetch.
                _canMove = moved;
                if (moved)
                    _buffer.Enqueue(_underlyingEnumerator.Current);
            } while (moved && _buffer.Count < BufferSize);
        }

        // The queue can still be empty here when the underlying enumerator had nothing left on
        // this fetch.
        if (_buffer.Any())
        {
            _current = _buffer.Dequeue();
            return true;
        }
        else
        {
            _current = default(T);
            return false;
        }
    }

    /// <summary>
    /// Reset and Dispose also run under a new impersonation context, since both reach the
    /// underlying enumerator.
    /// </summary>
    public void Reset()
    {
        using (BeginImpersonation())
        {
            _underlyingEnumerator.Reset();
        }
    }

    #endregion

    #region Implementation of IDisposable

    public void Dispose()
    {
        using (BeginImpersonation())
        {
            _underlyingEnumerator.Dispose();
        }
    }

    #endregion

    #region Private fields

    /// <summary>
    /// Serves both as the queue's initial capacity and as the maximum number of items pulled per
    /// fetch.
    /// </summary>
    private const int BufferSize = 100;

    private readonly IEnumerator<T> _underlyingEnumerator;
    private readonly Func<ImpersonationToken> _impersonationTokenProvider;

    private T _current;

    private readonly Queue<T> _buffer = new Queue<T>(BufferSize);
    /// <summary>
    /// Starts true so the first MoveNext reaches the underlying enumerator.
    /// </summary>
    private bool _canMove = true;

    #endregion
}

/// <summary>
/// Same row mapping as DatabasePermissionReader, but for server-level permissions, which have their
/// own class codes and major id handling.
/// </summary>
internal sealed class ServerPermissionReader : CollectorBase<Permission>, ServerCollector, IDbLoadable
{
    #region Abstract methods implementations

    public override SitObjectType ObjectKind => SitObjectType.ServerPermission;

    protected override IDbCommand CreateCommand()
    {
        return Database.BuildGetAllServerPermissionsCmd();
    }

    protected override IDisposableConsumer<Permission> CreateConsumer()
    {
        return Writer.GetPermissionsConsumer();
    }

    protected override Permission ReadObject(IDataReader dr)
    {
        var permission = new Permission();
        // A major_id of 100 is stored as 0 and any other value is kept, so 100 becomes 0 while 5
        // stays 5.
        int majorId = SqlHelper.GetValue<int>(dr, "major_id");
        if (majorId == 100)
        {
            majorId = 0;
        }

        permission.Object = new SecurableObjectId
        {
            MajorId = majorId,
            MinorId = SqlHelper.GetValue<int>(dr, "minor_id"),
            Type = GetSecObjType(SqlHelper.GetValue<byte>(dr, "class"))
        };

        permission.Grantee = SqlHelper.GetValue<int>(dr, "grantee_principal_id");
        permission.Grantor = SqlHelper.GetValue<int>(dr, "grantor_principal_id");
        permission.PermType = SqlHelper.GetValue<string>(dr, "type");
        permission.Name = SqlHelper.GetValue<string>(dr, "permission_name");
        permission.State = SecurityLoader.ToPermissionState(SqlHelper.GetValue<string>(dr, "state_desc"));

        return permission;
    }

    protected override bool IsExcluded(Permission obj)
    {
        return SecurityFilter.IsIn(obj.Object);
    }

    /// <summary>
    /// Only three class bytes are recognised here, and every other value becomes Unknown.
    /// </summary>
    private SecurableObjectType GetSecObjType(byte objClass)
    {
        switch (objClass)
        {
            case 100:
                return SecurableObjectType.Server;
            case 101:
                return SecurableObjectType.ServerPrincipal;
            case 105:
                return SecurableObjectType.EndPoint;
            default:
                return SecurableObjectType.Unknown;
        }
    }

    #endregion
}

/// <summary>
/// Turns server principal rows into Login objects. Rows of type SERVER_ROLE produce null instead of
/// a Login.
/// </summary>
internal class LoginReader : CollectorBase<Login>, ServerCollector, IDbLoadable
{
    // The first path part of a login, lost with the rest of the class; "." as ServerRoleReader
    // starts its server-level paths.
    private const string IdPrefix = ".";

    #region Abstract methods implementations

    public override SitObjectType ObjectKind => SitObjectType.Login;

    protected override IDbCommand CreateCommand()
    {
        return Database.BuildGetAllLoginsCmd();
    }

    protected override IDisposableConsumer<Login> CreateConsumer()
    {
        return Writer.GetLoginsConsumer();
    }

    protected override Login ReadObject(IDataReader dr)
    {
        // An unrecognised type string makes GetServerPrincipalType throw, so such a row is not
        // skipped but ends the mapping with an exception.
        var serverPrincipalType = GetServerPrincipalType(SqlHelper.GetValue<string>(dr, "type"));
        if (serverPrincipalType == ServerPrincipalType.SERVER_ROLE)
        {
            return null;
        }

        var login = new Login();
        login.MajorId = SqlHelper.GetValue<int>(dr, "principal_id");
        login.Name = SqlHelper.GetValue<string>(dr, "name");
        // The path joins the prefix, a fixed security segment and the login name.
        login.Path = SecurityLoader.JoinParts(new[] { IdPrefix, @"\System Data\Security\Logins\", login.Name });
        // Every login gets the same parent: the server, with id 0.
        login.ParentId = new ObjectId{Id = 0, Type = ObjectType.Server};

        login.SidBin = SqlHelper.GetValue<byte[]>(dr, "sid");
        // Sid holds the converted form of the binary SID, and both forms are kept.
        login.Sid = SqlHelper.Convert(login.SidBin);

        login.IsDisabled = SqlHelper.GetValue<bool>(dr, "is_disabled");
        login.LoginType = serverPrincipalType;
        // owning_principal_id is read only when ServerVersion is at least Version11; otherwise
        // Owner stays null.
        login.Owner = (ServerVersion >= SqlServerVersions.Version11)
            ? SqlHelper.GetValue<int?>(dr, "owning_principal_id")
            : null;

        return login;
    }

    /// <summary>
    /// Matching is exact and case-sensitive on the type description string.
    /// </summary>
    private ServerPrincipalType GetServerPrincipalType(string typeDescription)
    {
        switch (typeDescription)
        {
            case "SQL_LOGIN":
                return ServerPrincipalType.SQL_LOGIN;
            case "WINDOWS_LOGIN":
                return ServerPrincipalType.WINDOWS_LOGIN;
            case "WINDOWS_GROUP":
                return ServerPrincipalType.WINDOWS_GROUP;
            case "SERVER_ROLE":
                return ServerPrincipalType.SERVER_ROLE;
            case "CERTIFICATE_MAPPED_LOGIN":
                return ServerPrincipalType.CERTIFICATE_MAPPED_LOGIN;
            case "ASYMMETRIC_KEY_MAPPED_LOGIN":
                return ServerPrincipalType.ASYMMETRIC_KEY_MAPPED_LOGIN;
            default:
                throw new InvalidCastException("Unsupported server principal type: " + typeDescription + ".");
        }
    }

    #endregion
}

/// <summary>
/// Reads the current database's certificates. Shared fields come from
/// SecurityLoader.LoadDatabaseObject, keyed by certificate_id and the database's MajorId.
/// </summary>
internal class CertificateReader : ObjectLoaderBase<Certificate>, DatabaseCollector, IDbLoadable
{
    // The first path part of a certificate, lost with the rest of the class (as LoginReader's).
    private const string IdPrefix = ".";

    #region Abstract methods implementations

    public override SitObjectType ObjectKind => SitObjectType.Certificate;

    protected override IDbCommand CreateCommand()
    {
        return Database.BuildGetAllCertificatesCmd(DbObject.Name);
    }

    protected override IDisposableConsumer<Certificate> CreateConsumer()
    {
        return Writer.GetCertificateConsumer();
    }

    protected override Certificate ReadObject(IDataReader dr)
    {
        var certificate = new Certificate();
        SecurityLoader.LoadDatabaseObject(certificate, "certificate_id", dr, DbObject.MajorId);
        // Unlike LoginReader's path, this one is prefixed with the database name, which keeps
        // certificates from different databases apart.
        certificate.Path = SecurityLoader.JoinPrefixedParts(DbObject.Name, new[] { IdPrefix, @"\Security\Certificates\", certificate.Name });
        return certificate;
    }

    #endregion
}
