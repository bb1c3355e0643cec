namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    using System;

    /// <summary>
    /// Command for data collection job.
    /// </summary>
    public class DataCollectionCommand
    {
        /// <summary>
        /// Command name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Command container.
        /// </summary>
        public string Container { get; set; }

        /// <summary>
        /// Audited system.
        /// </summary>
        public Guid AuditedSystem { get; set; }
    }
}
