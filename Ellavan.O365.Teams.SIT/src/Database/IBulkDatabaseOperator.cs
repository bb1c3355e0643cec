using System;
using System.Collections.Generic;
using System.Data;

namespace Ellavan.O365.Teams.SIT.Database
{
    /// <summary>
    /// Wrapper for database operations. Uses as temporary storade for sql requests.
    /// </summary>
    public interface IBulkDatabaseOperator : IDisposable
    {
        /// <summary>
        /// Must be called before BulkSave, as SessionUploader does.
        /// </summary>
        void InitBulkOperation();

        /// <summary>
        /// Bulk save data via SqlBulkCopy.
        /// </summary>
        /// <param name="tables">List of datatables for uploading.</param>
        void BulkSave(IEnumerable<DataTable> tables);

        /// <summary>
        /// Closes what InitBulkOperation opened.
        /// </summary>
        void EndBulkOperation();
    }
}
