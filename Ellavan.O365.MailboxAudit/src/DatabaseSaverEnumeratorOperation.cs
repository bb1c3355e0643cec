/*
 * Streams enumerated PowerShell objects into a file database. Each item goes through the supplied
 * converter and is appended. When enumeration ends or fails, the database is disposed unless the
 * caller passed false to keep it open.
 */
using System;
using System.Management.Automation;
using Ellavan.Auditing.Services.Database;
using Ellavan.O365.MailboxAuditLog;

namespace Ellavan.O365.MailboxAudit
{
    internal class DatabaseSaverEnumeratorOperation<T> : EnumeratorOperation<PSObject>
    {
        /// <summary>
        /// With false the caller keeps ownership and must dispose the database itself, in both the
        /// success and the error path.
        /// </summary>
        private readonly bool disposeDatabase;
        private readonly FileDatabase<T> database;
        private readonly Func<PSObject, T> converter;

        public DatabaseSaverEnumeratorOperation(FileDatabase<T> database, Func<PSObject, T> converter, bool disposeDatabase = true)
        {
            this.database = database;
            this.disposeDatabase = disposeDatabase;
            this.converter = converter;
        }

        public override void BeforeEnumerationAction()
        {
        }

        public override void AfterEnumerationAction()
        {
            if (disposeDatabase)
                database.Dispose();
        }

        public override void ErrorEnumerationAction()
        {
            if (disposeDatabase)
                database.Dispose();
        }

        public override void EnumerationAction(PSObject item)
        {
            // Nothing here catches exceptions, so one thrown by the converter or by Append leaves
            // this method.
            database.Append(converter.Invoke(item));
        }
    }
}
