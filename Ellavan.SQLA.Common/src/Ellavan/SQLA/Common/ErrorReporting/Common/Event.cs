namespace Ellavan.SQLA.Common.ErrorReporting.Common
{
    using System;
    using System.Linq;

    /// <summary>
    /// Class that represents event.
    /// </summary>
    [Serializable]
    public class Event
    {
        /// <summary>
        /// Gets or sets LORVERA event ID that should be used for event reporting.
        /// </summary>
        public LorveraEventId LorveraEventId { get; set; }

        /// <summary>
        /// Gets or sets SQLA event ID that should be used for event message resolution.
        /// </summary>
        public SqlaEventId SqlaEventId { get; set; }

        /// <summary>
        /// Gets or sets type of the event.
        /// </summary>
        public EventType Type { get; set; }

        /// <summary>
        /// Gets or sets managed object that event relates to.
        /// </summary>
        public string ManagedObject { get; set; }

        /// <summary>
        /// Gets or sets target that event relates to.
        /// </summary>
        public string Target { get; set; }

        /// <summary>
        /// Gets or sets ID of the task that the event is related to. Can be <c>null</c> if the event is not related to any of the tasks.
        /// </summary>
        public string TaskId { get; set; }

        /// <summary>
        /// Gets or sets optional parameters of the message.
        /// </summary>
        public string[] Parameters { get; set; }

        /// <summary>
        /// Returns the string representation of the event.
        /// </summary>
        public override string ToString()
        {
            // A null parameter array yields no text after "Parameters:", while an empty array
            // yields an empty join and the same result.
            string parameterString = Parameters == null
                ? string.Empty
                : string.Join("\r\n", Parameters.Select(p => "\r\n[" + p + "]").ToArray());

            // Diagnostic text only; event log output is built from the same fields by
            // EventLogListener instead.
            return $"LORVERA ID: {LorveraEventId}, SQLA ID: {SqlaEventId}, Type: {Type},"
                   + $" Managed object: {ManagedObject}, Target: {Target},"
                   + $" Task ID: {TaskId}, Parameters:{parameterString}";
        }
    }
}
