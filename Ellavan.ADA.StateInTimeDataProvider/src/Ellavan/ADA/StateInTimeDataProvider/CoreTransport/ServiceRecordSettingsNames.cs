namespace Ellavan.ADA.StateInTimeDataProvider.CoreTransport
{
    /// <summary>
    /// Available names for nodes in ServiceRecord for core SiT commands
    /// </summary>
    public static class ServiceRecordSettingsNames
    {
        /// <summary>
        /// SiT objects
        /// </summary>
        public const string AdSitObjectsNodeType = "Objects";
        /// <summary>
        /// SiT objects permission access mask
        /// </summary>
        public const string AdSitPermissionAccessMaskNodeType = "PermissionAccessMask";
        /// <summary>
        /// SiT properties
        /// </summary>
        public const string AdSitPropertiesNodeType = "Properties";
        /// <summary>
        /// SiT property values
        /// </summary>
        public const string AdSitPropertyValuesNodeType = "PropertyValues";
        /// <summary>
        /// SiT DIT schema
        /// </summary>
        public const string AdSitSchemaNodeType = "Schema";
        /// <summary>
        /// SiT objects and trustees and them permissions
        /// </summary>
        public const string AdSitSubjectsOnObjectsMapNodeType = "SubjectsOnObjectsMap";
        /// <summary>
        /// SiT service record node with common information, all nodes above is nested into service record
        /// </summary>
        public const string ServiceRecordNodeType = "ServiceRecord";

        /// <summary>
        /// The request and response status node names are used as given.
        /// </summary>
        public const string RequestStatusNodeType = "RequestStatus";
        /// <summary>
        /// Pairs with RequestStatusNodeType for the reply side of a SiT command.
        /// </summary>
        public const string ResponseStatusNodeType = "ResponseStatus";
        /// <summary>
        /// Record category value
        /// </summary>
        public const string Category = "Category";
        /// <summary>
        /// Operation value
        /// </summary>
        public const string Operation = "Operation";
        /// <summary>
        /// Error code value
        /// </summary>
        public const string ErrorCode = "ErrorCode";
        /// <summary>
        /// Audit system value
        /// </summary>
        public const string AuditSystem = "AuditSystem";
        /// <summary>
        /// Flow status
        /// </summary>
        public const string Status = "Status";
        /// <summary>
        /// Describes the status in details.
        /// </summary>
        public const string Message = "Message";
        /// <summary>
        /// Item that needs to be tracked by provider side. ItemName, ItemType
        /// </summary>
        public const string Item = "Item";

        /// <summary>
        /// The name of collection source.
        /// </summary>
        public const string Source = "Source";

        /// <summary>
        /// Process ID
        /// </summary>
        public const string ProcessId = "Process";

        /// <summary>
        /// Time of operation change.
        /// </summary>
        public const string Time = "Time";
    }
}
