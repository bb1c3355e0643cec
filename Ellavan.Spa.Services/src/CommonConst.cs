namespace Ellavan.Spa.Services
{
    /// <summary>Trace-log messages of the configuration service.</summary>
    internal static class CommonConst
    {
        public const string CannotSetConfiguration = "Cannot set configuration";

        /// <summary>Format: {0} is the error of the monitored object.</summary>
        public const string ErrorMessage = "Error: {0}";
    }
}
