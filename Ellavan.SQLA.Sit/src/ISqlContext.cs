// Written from its callers (the collect jobs, through SnapshotCollectorBase.Database): the SQL
// context the jobs query through, lost from Ellavan.SQLA.Sit. Its one implementation,
// SqlCollectContext, keeps its commands under numbered names whose SQL is hidden behind
// FormatStrings keys; which numbered command each named member ran was lost with the type.
using System.Data;

internal interface ISqlContext
{
    IDbCommand CreateDataBaseConnectionCommand();
    IDbCommand CreateConnectionCommandOfTransport();
    IDbCommand GetServer();
    IDbCommand GetServerInfo();
    IDbCommand CreateServerRoleMembersCommand();
    IDbCommand CreateHttpEndPointsCommand();
    IDbCommand GetAvailabilityGroupEnumerationCommand();
    IDbCommand BuildGetAllServerPermissionsCmd();
    IDbCommand BuildGetAllLoginsCmd();
    IDbCommand CreateServerCredentialsCommand();
    IDbCommand CreateServerRolesCommand();

    IDbCommand CreateRolesCommand(string database);
    IDbCommand CreateEntityConnectionCommand(string database);
    IDbCommand CreateDatabaseDBOIDCommand(string database);
    IDbCommand CreateDatabaseSizeCommand(string database);
    IDbCommand CreateCommand(string database);
    IDbCommand GetListSqlObjectsCmd(string database);
    IDbCommand GetColumnCommand(string database);
    IDbCommand CreateSqlCommand(string database);
    IDbCommand SelectContractsCommand(string database);
    IDbCommand CreateRemoteServiceBindingsCommand(string database);
    IDbCommand GetApplicationRole(string database);
    IDbCommand CreateDatabaseFilesCommand(string database);
    IDbCommand CreateAssemblySelectCommand(string database);
    IDbCommand CreateAsymmetricKeySelectCommand(string database);
    IDbCommand GetIndexCommand(string database);
    IDbCommand CreateCommandOfSymmetricKey(string database);
    IDbCommand BuildGetAllDatabasePermissionsCmd(string database);
    IDbCommand BuildGetAllCertificatesCmd(string database);
    IDbCommand CreateExternalLanguagesCommand(string database);
    IDbCommand CreateDatabaseBackupCommand(string database);
    IDbCommand CreateDestinationDataSpaceCommand(string database);
    IDbCommand CreateTypesCommand(string database);

    /// <summary>The command of a named extractor (Extractors.cs), for the database given or, with null, the server.</summary>
    IDbCommand CreateExtractorCommand(string extractor, string database);
}
