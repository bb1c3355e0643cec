/*
 * Mutable, COM-visible holder for database connection details. The integration class fills it and
 * callers read it through a read-only interface.
 */
using System.Runtime.InteropServices;

namespace AccessInformationCenter.Ellavan
{
    [Guid("33da49d5-40b1-4c32-a871-23450e609bb0")]
    [ComVisible(true)]
    public class EllavanDatabaseSettings : IEllavanDatabaseSettings
    {
        public string HostName { get; set; }
        public string InstanceName { get; set; }
        public string DatabaseName { get; set; }
        /// <summary>
        /// Zero when the configuration gives no port.
        /// </summary>
        public int Port { get; set; }
    }
}
