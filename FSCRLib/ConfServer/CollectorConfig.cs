// Part of FSCRLib, missing from the tree and written from its caller (091 Pleione.Upgrade): the
// File Server Auditing collector settings of one managed object, as CollectorConfigLoader reads them.
namespace FSCRLib.ConfServer
{
    /// <summary>
    /// The collector settings of one File Server Auditing managed object. Each property is stored
    /// under its own name in the CollectorSettings section; a missing value reads as false.
    /// </summary>
    public class CollectorConfig
    {
        /// <summary>Permissions (DACL) changes are reported.</summary>
        public bool DaclReporting { get; set; }

        /// <summary>Permissions (DACL) changes are reported together with share-level permissions.</summary>
        public bool DaclWithShareLevelReporting { get; set; }
    }
}
