namespace Ellavan.Spa.Services.SpaService.Configurations
{
    /// <summary>The element and attribute names of the service's own configuration section (as the ConfigurationProperty attributes name them).</summary>
    internal static class ConfigurationNames
    {
        public const string ErrorsThrottlingSectionName = "errorsThrottling";

        public const string ThrottlingIntervalPropertyName = "throttlingInterval";
    }
}
