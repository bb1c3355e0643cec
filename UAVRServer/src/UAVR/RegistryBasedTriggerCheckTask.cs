// Missing from the tree: written from its caller (ReportMailTask), which reads only this name.
namespace UAVR
{
    public static class RegistryBasedTriggerCheckTask
    {
        /// <summary>The named event that stands while a configuration change is being applied.</summary>
        public const string ConfigurationChangedEvent = @"Global\UAVRConfigurationChanged";
    }
}
