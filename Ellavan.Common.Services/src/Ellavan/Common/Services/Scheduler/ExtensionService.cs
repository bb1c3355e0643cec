namespace Ellavan.Common.Services.Scheduler
{
    internal static class ExtensionService
    {
        /// <summary>
        /// Extension of the task files XmlTaskStorage keeps.
        /// </summary>
        public const string xmlExtension = ".xml";
    }
}
