/*
 * Reads one row of FGA audit settings as four per-operation flags. Each property reads its column
 * from the wrapped TableRow on every access and is true only when the text is exactly "A".
 */
namespace Ellavan.Cancellation.Oracle.Wrappers {

    /// <summary>
    /// Represents FGA audit settings table
    /// </summary>
    internal class FgaAuditSettingsTableWrapper : IFgaAuditSettingsTableWrapper {
        private readonly TableRow row;
        internal FgaAuditSettingsTableWrapper(TableRow row) {
            this.row = row;
        }
        /// <see cref="IFgaAuditSettingsTableWrapper.Select"/>
        public bool Select {
            get {
                // The comparison is ordinal and case-sensitive, so "a", " A" or an empty value all
                // give false. A null column value throws NullReferenceException before the
                // comparison.
                return row.GetValue("SEL").ToString().Equals("A");
            }
        }
        /// <see cref="IFgaAuditSettingsTableWrapper.Insert"/>
        public bool Insert {
            get {
                return row.GetValue("INS").ToString().Equals("A");
            }
        }
        /// <see cref="IFgaAuditSettingsTableWrapper.Update"/>
        public bool Update {
            get {
                return row.GetValue("UPD").ToString().Equals("A");
            }
        }
        /// <see cref="IFgaAuditSettingsTableWrapper.Delete"/>
        public bool Delete {
            get {
                return row.GetValue("DEL").ToString().Equals("A");
            }
        }
    }
}
