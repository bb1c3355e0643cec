/*
 * Kinds of audit task, one value per kind of collection run.
 */
namespace Ellavan.O365.Teams.Common
{
    public enum AuditTaskType
    {
        Changes,
        Sit,
        SitUpload,
        Other,
        Activity,
        Synchronization
    }
}
