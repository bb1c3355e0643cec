/*
 * Exposes one object audit settings row as raw text per operation. Each of the six properties
 * reads a fixed three-letter column from the wrapped TableRow on every access and returns its
 * ToString without interpreting it. GetColumns lists the same six column names, in the order DEL,
 * INS, SEL, UPD, FBK, REN.
 */
using System.Data;

namespace Ellavan.Cancellation.Oracle.Wrappers {
    /// <summary>
    /// Represents object audit table
    /// </summary>
    internal class ObjectAuditTableWrapper : IObjectAuditTableWrapper {
        private readonly TableRow row;

        internal ObjectAuditTableWrapper(TableRow row) {
            this.row = row;
        }

        /// <see cref="IObjectAuditTableWrapper.Delete"/>
        public string Delete {
            get {
                return row.GetValue("DEL").ToString();
            }
        }

        /// <see cref="IObjectAuditTableWrapper.Insert"/>
        public string Insert {
            get {
                return row.GetValue("INS").ToString();
            }
        }

        /// <see cref="IObjectAuditTableWrapper.Select"/>
        public string Select {
            get {
                return row.GetValue("SEL").ToString();
            }
        }

        /// <see cref="IObjectAuditTableWrapper.Update"/>
        public string Update {
            get {
                return row.GetValue("UPD").ToString();
            }
        }

        /// <see cref="IObjectAuditTableWrapper.Flashback"/>
        public string Flashback {
            get {
                return row.GetValue("FBK").ToString();
            }
        }

        /// <see cref="IObjectAuditTableWrapper.Rename"/>
        public string Rename {
            get {
                return row.GetValue("REN").ToString();
            }
        }

        /// <summary>
        /// Returns list of columns in object audit table
        /// </summary>
        internal static string[] GetColumns() {
            // A new array is built on each call, so callers can change it without affecting later
            // calls. A column added as a property needs adding here as well to keep the two lists
            // in step.
            return new[] { "DEL", "INS", "SEL", "UPD", "FBK", "REN" };
        }
    }
}
