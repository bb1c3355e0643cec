/*
 * Declares the callbacks a session import reports to: success, failure of the whole operation, and
 * per-item failures with a severity, plus a Failed flag.
 */
namespace Ellavan.Spa.Common.Sit.Database.SessionImportEventHandler
{
    using System;
    using Ellavan.Common.SitLib.Upload.Importer;
    
    internal interface ISessionImportHandler
    {
        bool Failed { get; }

        void OnOperationSucceded();

        void OnCommonOperationFailed(Exception exception);

        void OnItemOperationFailed(object itemId, string itemName, SeverityLevel severity, Exception exception);       
    }
}
