/*
 * Holds a named string constant used as the migration node setting key.
 */
namespace Ellavan.Auditing.Workflow
{
    public static class NodeSettingsNames
    {
        public const string IsMigration = "IsMigration";
    }
}
