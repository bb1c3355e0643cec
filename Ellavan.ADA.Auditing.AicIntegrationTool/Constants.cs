// Ellavan.ADA.Auditing.AicIntegrationTool is missing from the tree; written from its one caller
// (008 AicSnapshotDatabaseUploader.ReadAicEnabledConfigurations), only the name it uses.
namespace Ellavan.ADA.Auditing.AicIntegrationTool
{
    public static class Constants
    {
        public static class ConfigurationServer
        {
            /// <summary>
            /// The audited system whose containers ContainerConfigurationReader reads: the Active
            /// Directory system type id that 008's AicSettingsReader uses for the same configuration
            /// server (the original value is not in the tree).
            /// </summary>
            public const string ServerContainerId = "a071af15-a826-44b6-bf31-fb14ec05b67e";
        }
    }
}
