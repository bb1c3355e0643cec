/*
 * Logging categories with explicit numeric values, None being zero.
 */
namespace Ellavan.O365.Spa.Core.Logging
{
    public enum Category
    {
        None = 0,
        General = 1,
        CollectData = 2,
        AuditArchive = 3,
        Email = 4,
        Repository = 5,
    }
}
