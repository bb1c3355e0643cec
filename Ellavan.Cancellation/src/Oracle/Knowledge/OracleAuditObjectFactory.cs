/*
 * Turns the actions enabled in the settings into audit objects and yields them lazily in a fixed
 * order. Nothing is built until the caller enumerates, and each enumeration reads the settings
 * again. Every object gets the same instance, container name and cluster flag, and only the
 * privileges, pluggable database and system objects also get the database version. Sensitive data
 * objects come last, and each one yields a pair.
 */
using System.Collections.Generic;
using Ellavan.Cancellation.Oracle.Enums;
using Ellavan.Cancellation.Settings;

namespace Ellavan.Cancellation.Oracle.Knowledge;

internal class OracleAuditObjectFactory
{
    private readonly string containerName;

    private readonly string instance;

    private readonly ActionsToCollect supportedAudits;
    private readonly string DbVersion;

    private readonly bool isCluster;

    /// <summary>
    /// Stores the settings and connection values as given; the settings are not read until
    /// GetAuditObjects is enumerated.
    /// </summary>
    internal OracleAuditObjectFactory(ActionsToCollect supportedAudits, string instance, string containerName,
        string DbVersion, bool isCluster)
    {
        this.supportedAudits = supportedAudits;
        this.instance = instance;
        this.containerName = containerName;
        this.DbVersion = DbVersion;
        this.isCluster = isCluster;
    }

    /// <summary>
    /// Callers see the objects in the order of the checks below. When no action is enabled and the
    /// sensitive data configuration lists no objects, the sequence is empty.
    /// </summary>
    internal IEnumerable<OracleAuditObject> GetAuditObjects()
    {
        // first we check if failed OR successful logons are enabled and yield LogonsAuditObject, which handles both of them
        var failedLogons = supportedAudits.GetFailedLogons();
        var successfulLogons = supportedAudits.GetSuccessfulLogons();
        // One LogonsAuditObject covers both kinds, and its two flags tell it which to handle; when
        // both are off, no logons object is yielded.
        if (failedLogons || successfulLogons)
        {
            yield return new LogonsAuditObject(instance, containerName, isCluster, failedLogons, successfulLogons);
        }

        if (supportedAudits.GetLogoffs())
        {
            yield return new LogoffsAuditObject(instance, containerName, isCluster);
        }

        if (supportedAudits.GetDatapump())
        {
            yield return new DatapumpAuditObject(instance, containerName, isCluster);
        }

        if (supportedAudits.GetDirectPathApi())
        {
            yield return new DirectPathApiAuditObject(instance, containerName, isCluster);
        }

        if (supportedAudits.GetDirectories())
        {
            yield return new DirectoriesAuditObject(instance, containerName, isCluster);
        }

        if (supportedAudits.GetExecutableObjects())
        {
            yield return new ExecutableObjectsAuditObject(instance, containerName, isCluster);
        }

        if (supportedAudits.GetFlashbackArchive())
        {
            yield return new FlashbackArchiveAuditObject(instance, containerName, isCluster);
        }

        if (supportedAudits.GetMaterializedViews())
        {
            yield return new MaterializedViewAuditObject(instance, containerName, isCluster);
        }

        if (supportedAudits.GetPrivileges())
        {
            // Unlike the other constructors here, this one takes the version before the container
            // name.
            yield return new PrivilegesAuditObject(instance, DbVersion, containerName, isCluster);
        }

        if (supportedAudits.GetProfiles())
        {
            yield return new ProfilesAuditObject(instance, containerName, isCluster);
        }

        if (supportedAudits.GetRMAN())
        {
            yield return new RMANAuditObject(instance, containerName, isCluster);
        }

        if (supportedAudits.GetPluggableDatabase())
        {
            yield return new PluggableDatabaseAuditObject(instance, containerName, isCluster, DbVersion);
        }

        if (supportedAudits.GetRoles())
        {
            yield return new RolesAuditObject(instance, containerName, isCluster);
        }

        if (supportedAudits.GetSystemAudit())
        {
            // Like the pluggable database object, the system audit object takes the database
            // version after the cluster flag.
            yield return new SystemAuditObject(instance, containerName, isCluster, DbVersion);
        }

        if (supportedAudits.GetTables())
        {
            yield return new TablesAuditObject(instance, containerName, isCluster);
        }

        if (supportedAudits.GetTriggers())
        {
            yield return new TriggersAuditObject(instance, containerName, isCluster);
        }

        if (supportedAudits.GetUsers())
        {
            yield return new UsersAuditObject(instance, containerName, isCluster);
        }

        if (supportedAudits.GetViews())
        {
            yield return new ViewsAuditObject(instance, containerName, isCluster);
        }

        if (supportedAudits.GetMandatoryAudit())
        {
            yield return new MandatoryAuditObject(instance, containerName, isCluster);
        }

        if (supportedAudits.GetSysdbaAudit())
        {
            yield return new SysdbaAuditObject(instance, containerName, isCluster);
        }

        // The configuration is disposed when the loop finishes, or when the caller disposes the
        // enumerator early, for example by breaking out of a foreach.
        using (var sensitiveDataObjects = supportedAudits.GetSensitiveDataConfiguration())
        {
            // Each sensitive data object yields two audit objects, Standard first and then
            // FineGgrained. For example, with only failed logons enabled and two sensitive
            // objects, the sequence is one logons object followed by four sensitive objects.
            foreach (var sensitiveDataObject in sensitiveDataObjects.GetSensitiveDataObjects())
            {
                yield return new SensitiveAuditObject(instance, containerName, isCluster, sensitiveDataObject,
                    AuditTypes.Standard);
                yield return new SensitiveAuditObject(instance, containerName, isCluster, sensitiveDataObject,
                    AuditTypes.FineGgrained);
            }
        }
    }
}
