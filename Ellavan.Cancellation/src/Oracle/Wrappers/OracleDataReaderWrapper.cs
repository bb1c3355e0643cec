using Oracle.DataAccess.Client;
using System.Collections;
using System.Collections.Generic;

namespace Ellavan.Cancellation.Oracle.Wrappers {
    /// <summary>
    /// Simple wrapper on <see cref="OracleDataReader"/>. The wrapper creates a list of object for each row in result set. The wrapper allows iterating through results of SQL query (i.e. result set).
    /// A result set contains a number of tables. Each table contains a number of rows. Each row has a number of columns that can be accessed by column name, etc.
    /// </summary>
    internal class OracleDataReaderWrapper : IOracleDataReaderWrapper {
        /// <summary>
        /// The reader is owned by this wrapper and is disposed together with it.
        /// </summary>
        private readonly OracleDataReader reader;

        internal OracleDataReaderWrapper(OracleDataReader reader) {
            this.reader = reader;
        }

        /// <see cref="IEnumerable.GetEnumerator"/>
        public IEnumerator<List<object>> GetEnumerator() {
            // The enumeration consumes the reader's cursor, so a second enumeration of the same
            // wrapper yields no rows.
            while(reader.Read()) {
        	        // A fresh list is created for every row, so callers may keep a yielded list
        	        // after the reader advances. Values are in column ordinal order.
        	        List<object> values = new List<object>(reader.FieldCount);
        	        if (reader.HasRows) {
                        for (int i = 0; i < reader.FieldCount; i++) {
        	                // The indexer returns DBNull.Value for SQL NULL, not null.
        	                values.Add(reader[i]);
                        }
                        yield return values;
        	        }
            }
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        /// <see cref="IOracleDataReaderWrapper.Read"/>
        public bool Read() {
            return reader.Read();
        }

        /// <see cref="IOracleDataReaderWrapper.this"/>
        public object this[int index] => reader[index];

        public void Dispose() {
            // Disposing closes the reader, which ends any enumeration still in progress.
            reader?.Dispose();
        }
    }
}
