/*
 * Deletes items from a container's current snapshot session when they no longer appear in the
 * scanned scope. The settings given at construction supply the database operator and the container
 * identity. RemoveUnusedSessionItems looks up the session and reads its item names. It maps each
 * name through the caller's function and compares the result with the scope names, ignoring case.
 * Each item that matches no scope name is deleted with the given action.
 * RemoveAzureUnusedSessionItems runs the same path with the operator's Azure delete as that
 * action.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;

namespace Ellavan.Common.StateInTimeUpload
{
    public class DatabaseSynchronizationManager
    {
        #region Constructors

        private readonly DatabaseSynchronizationManagerSettings _settings;

        public DatabaseSynchronizationManager(DatabaseSynchronizationManagerSettings settings)
        {
            _settings = settings;
        }

        #endregion

        #region Public methods

        public void RemoveAzureUnusedSessionItems(IEnumerable<string> scopeItemsNames, Func<string, string> originalItemName)
        {
            RemoveUnusedSessionItems(scopeItemsNames, originalItemName, _settings.DbManager.DeleteAzureSessionItem);
        }

        public void RemoveUnusedSessionItems(IEnumerable<string> scopeItemsNames, Func<string, string> originalItemName, Action<int, int> deleteItem)
        {
            int sessionId;

            Trace.TraceInformation("Start of cleaning of unused items in a state-in-time scan scope of AD.");

            // 0 session id is actual snapshot of scope
            sessionId = _settings.DbManager.GetZeroSessionId(_settings.ContainerName, _settings.ProductId, _settings.ContainerId);
            // A negative id is only traced here; the item lookup below still runs with that id.
            if (sessionId < 0)
                Trace.TraceInformation($"There is no actual snapshot for the container {this._settings.ContainerName}");

            Trace.TraceInformation($"Select items to remove in the session with id = {sessionId}");
            List<string> dbItems = _settings.DbManager.GetSessionItems(sessionId);

            // A null item list skips the loop, so nothing is deleted and only the finish message
            // is traced.
            if (dbItems != null)
                foreach (string azureItemNameId in dbItems)
                {
                    // from azure part of name (like test@netdomain@container@id -> test@netdomain) we need actual name of database item
                    string dbItemName = originalItemName(azureItemNameId);

                    // The scope names are enumerated once for each database item, so a lazily
                    // built sequence is re-evaluated on every pass. For example, "Test@netdomain"
                    // matches a scope entry "test@netdomain" because the comparison is ordinal and
                    // ignores case.
                    if (!scopeItemsNames.Any(scopeItemName => string.Equals(scopeItemName, dbItemName, StringComparison.OrdinalIgnoreCase)))
                    {
                        Trace.TraceInformation($"Mark item {azureItemNameId} to delete from actual snapshot");

                        _settings.DbManager.GetItem(azureItemNameId, sessionId, out int itemId);

                        // A negative id means the item was not found in this session, so the item
                        // is left alone.
                        if (itemId >= 0)
                        {
                            // A null action falls back to the Azure delete, so both public entry
                            // points end in the same call when no action is given.
                            if (deleteItem != null)
                                deleteItem(sessionId, itemId);
                            else
                                _settings.DbManager.DeleteAzureSessionItem(sessionId, itemId);
                        }
                    }
                }
            Trace.TraceInformation("Finish of cleaning of unused items in a state-in-time scan scope of AD. ");
        }

        #endregion

    }
}
