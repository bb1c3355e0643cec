// The named half of SqlCollectContext (ISqlContext). The name-to-number mapping of its hidden
// commands was lost, so the named members cannot pick a numbered command: each throws
// NotSupportedException, except SelectContractsCommand, which SqlCollectContext still holds under
// its name. Guessing a mapping would run the wrong hidden query.
using System;
using System.Data;

internal sealed partial class SqlCollectContext
{
    private static IDbCommand Lost(string name)
    {
        throw new NotSupportedException("Which of SqlCollectContext's numbered commands " + name + " runs was lost with ISqlContext.");
    }

    public IDbCommand CreateDataBaseConnectionCommand() => Lost(nameof(CreateDataBaseConnectionCommand));
    public IDbCommand CreateConnectionCommandOfTransport() => Lost(nameof(CreateConnectionCommandOfTransport));
    public IDbCommand GetServer() => Lost(nameof(GetServer));
    public IDbCommand GetServerInfo() => Lost(nameof(GetServerInfo));
    public IDbCommand CreateServerRoleMembersCommand() => Lost(nameof(CreateServerRoleMembersCommand));
    public IDbCommand CreateHttpEndPointsCommand() => Lost(nameof(CreateHttpEndPointsCommand));
    public IDbCommand GetAvailabilityGroupEnumerationCommand() => Lost(nameof(GetAvailabilityGroupEnumerationCommand));
    public IDbCommand BuildGetAllServerPermissionsCmd() => Lost(nameof(BuildGetAllServerPermissionsCmd));
    public IDbCommand BuildGetAllLoginsCmd() => Lost(nameof(BuildGetAllLoginsCmd));
    public IDbCommand CreateServerCredentialsCommand() => Lost(nameof(CreateServerCredentialsCommand));
    public IDbCommand CreateServerRolesCommand() => Lost(nameof(CreateServerRolesCommand));

    public IDbCommand CreateRolesCommand(string database) => Lost(nameof(CreateRolesCommand));
    public IDbCommand CreateEntityConnectionCommand(string database) => Lost(nameof(CreateEntityConnectionCommand));
    public IDbCommand CreateDatabaseDBOIDCommand(string database) => Lost(nameof(CreateDatabaseDBOIDCommand));
    public IDbCommand CreateDatabaseSizeCommand(string database) => Lost(nameof(CreateDatabaseSizeCommand));
    public IDbCommand CreateCommand(string database) => Lost(nameof(CreateCommand));
    public IDbCommand GetListSqlObjectsCmd(string database) => Lost(nameof(GetListSqlObjectsCmd));
    public IDbCommand GetColumnCommand(string database) => Lost(nameof(GetColumnCommand));
    public IDbCommand CreateSqlCommand(string database) => Lost(nameof(CreateSqlCommand));
    public IDbCommand CreateRemoteServiceBindingsCommand(string database) => Lost(nameof(CreateRemoteServiceBindingsCommand));
    public IDbCommand GetApplicationRole(string database) => Lost(nameof(GetApplicationRole));
    public IDbCommand CreateDatabaseFilesCommand(string database) => Lost(nameof(CreateDatabaseFilesCommand));
    public IDbCommand CreateAssemblySelectCommand(string database) => Lost(nameof(CreateAssemblySelectCommand));
    public IDbCommand CreateAsymmetricKeySelectCommand(string database) => Lost(nameof(CreateAsymmetricKeySelectCommand));
    public IDbCommand GetIndexCommand(string database) => Lost(nameof(GetIndexCommand));
    public IDbCommand CreateCommandOfSymmetricKey(string database) => Lost(nameof(CreateCommandOfSymmetricKey));
    public IDbCommand BuildGetAllDatabasePermissionsCmd(string database) => Lost(nameof(BuildGetAllDatabasePermissionsCmd));
    public IDbCommand BuildGetAllCertificatesCmd(string database) => Lost(nameof(BuildGetAllCertificatesCmd));
    public IDbCommand CreateExternalLanguagesCommand(string database) => Lost(nameof(CreateExternalLanguagesCommand));
    public IDbCommand CreateDatabaseBackupCommand(string database) => Lost(nameof(CreateDatabaseBackupCommand));
    public IDbCommand CreateDestinationDataSpaceCommand(string database) => Lost(nameof(CreateDestinationDataSpaceCommand));
    public IDbCommand CreateTypesCommand(string database) => Lost(nameof(CreateTypesCommand));
    public IDbCommand CreateExtractorCommand(string extractor, string database) => Lost(extractor);
}
