/*
 * Keeps TenantToScopeMap.xml, a shared list pairing scope names with scope item ids, and refuses a
 * name already held by another existing scope item under the same parent. Validate resolves the
 * name, locks a named mutex, creates an empty map file if needed and reads the list. It then
 * writes an updated list or throws DuplicateItemException. Each write first removes every entry of
 * the validated id, so renaming an item replaces its old entry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Threading;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.Common.Services;
using Ellavan.Auditing.Workflow.Interfaces;

namespace Ellavan.Auditing.Workflow
{
    /// <summary>
    /// One map entry, pairing a scope name (TenantName) with a scope item id string; XmlSerializer
    /// stores both public fields.
    /// </summary>
    [Serializable]
    public class TenantScopeItem
    {
        public string TenantName;
        public string ScopeItemId;

        /// <summary>
        /// For XmlSerializer, which reads the map.
        /// </summary>
        public TenantScopeItem()
        {
        }

        public TenantScopeItem(string TenantName, string ScopeItemId)
        {
            this.TenantName = TenantName;
            this.ScopeItemId = ScopeItemId;
        }
    }

    public class TenantScopeValidator : IValidator
    {
        private readonly string _mapFilePath;
        private List<TenantScopeItem> _tenantScopeItems;
        /// <summary>
        /// Shared by validators for the same map file, since its name comes from the file path;
        /// created once and reused by each Validate.
        /// </summary>
        private readonly Mutex _mutex;
        private string _tenantScopeItemId;
        private string _scopeName;
        private Func<string> _scopeNameGetter;

        /// <summary>
        /// 011's ContainerConfigurationReader names the scope item's arguments guid and name.
        /// </summary>
        public TenantScopeValidator(string tenantScopeMapFileDirectory, string guid, string name) : this(tenantScopeMapFileDirectory, guid)
        {
            _scopeName = name;
        }

        public TenantScopeValidator(string tenantScopeMapFileDirectory, string scopeItemGuid, Func<string> scopeNameGetter) : this(tenantScopeMapFileDirectory,scopeItemGuid)
        {
            _scopeNameGetter = scopeNameGetter;
        }

        protected TenantScopeValidator(string tenantScopeMapFileDirectory, string scopeItemGuid)
        {
            _mapFilePath = Path.Combine(tenantScopeMapFileDirectory, "TenantToScopeMap.xml");
            // Colons are stripped first; for example C:\Data\TenantToScopeMap.xml becomes
            // C\Data\TenantToScopeMap.xml before CreateGlobalWaitHandleName builds the name.
            var mutexName = SynchronizationHelper.CreateGlobalWaitHandleName(_mapFilePath.Replace(":", string.Empty));
            _mutex = SynchronizationHelper.CreateAllowEveryoneMutex(mutexName);
            _tenantScopeItemId = scopeItemGuid;
        }

        private static void RemoveScopeItem(List<TenantScopeItem> scopeItems, string scopeItemId)
        {
            scopeItems.RemoveAll(e => e.ScopeItemId.Equals(scopeItemId, StringComparison.OrdinalIgnoreCase));
        }

        public void Validate()
        {
            Common.Services.TraceHelper.TraceVerbose("Enter TenantScopeValidator.Validate");

            // The getter is called only while _scopeName is null or empty, and its result is kept.
            // With no name and no getter, Validate returns before touching the mutex or the file.
            if (string.IsNullOrEmpty(_scopeName))
            {
                if (_scopeNameGetter == null)
                {
                    Trace.TraceInformation($"Scope name getter is null. Validation cannot be performed because of this.");
                    return;
                }
                _scopeName = _scopeNameGetter();
            }

            // All file reads and writes below happen while the mutex is held; the finally releases
            // it even when DuplicateItemException is thrown.
            SynchronizationHelper.WaitOneAbandonSafe(_mutex);

            try
            {
                // A file holding an empty map is created on first use so that the storage can read it.
                if (!File.Exists(_mapFilePath))
                {
                    using (var fs = File.Create(_mapFilePath))
                        new XmlObjectSerializer<List<TenantScopeItem>>().Serialize(fs, new List<TenantScopeItem>());
                }

                using (var storage = new SerializableObjectStorage<List<TenantScopeItem>>(_mapFilePath, new XmlObjectSerializer<List<TenantScopeItem>>()))
                {
                    _tenantScopeItems = storage.Read();

                    // A name absent from the map is recorded at once for this id, and the check
                    // below then finds that pair and skips the duplicate search. Example: with map
                    // {A, id1}, validating id1 as B drops {A, id1}, adds {B, id1} and writes.
                    if(_tenantScopeItems.FirstOrDefault(e => e.TenantName.Equals(_scopeName, StringComparison.OrdinalIgnoreCase)) is null)
                    {
                        var message = $"No tenant scope item with {_scopeName} name, adding new one.";
                        Common.Services.TraceHelper.TraceVerbose(message);
                        RemoveScopeItem(_tenantScopeItems, _tenantScopeItemId);
                        _tenantScopeItems.Add(new TenantScopeItem(_scopeName, _tenantScopeItemId));
                        storage.Write(_tenantScopeItems);
                    }

                    // Reaching the else branch means every entry with this name belongs to another
                    // id; those entries are the duplicate candidates.
                    if (_tenantScopeItems.FirstOrDefault(e => e.TenantName.Equals(_scopeName, StringComparison.OrdinalIgnoreCase) && e.ScopeItemId.Equals(_tenantScopeItemId, StringComparison.OrdinalIgnoreCase)) != null)
                    {
                        Common.Services.TraceHelper.TraceVerbose($"There is duplicated name '{_scopeName}' but from the same scope item. No need to validate");
                    }
                    else
                    {
                        // Reads the validated item's own name and parent for comparison; new Guid
                        // throws FormatException if the id string is not a GUID.
                        ScopeItemsHelper.ScopeItemExists(new System.Guid(_tenantScopeItemId), out string itemName, out var parentItemId, false);

                        // ToList takes a copy, so the loop can remove entries from
                        // _tenantScopeItems while iterating.
                        var tenantScopeItems = _tenantScopeItems
                            .Where(IsScopeItemEqualsItemName)
                            .ToList();

                        var isDuplicateFound = false;
                        var existingScopeItemName = string.Empty;
                        var existingScopeItemId = Guid.Empty;
                        foreach (var existingScopeItem in tenantScopeItems)
                        {
                            existingScopeItemId = new System.Guid(existingScopeItem.ScopeItemId);

                            // An entry whose item exists under the same parent is a duplicate. One
                            // under another parent is kept and skipped, and one whose item is not
                            // found is removed from the list.
                            if(ScopeItemsHelper.ScopeItemExists(existingScopeItemId, out string scopeName, out var parentId, true))
                            {
                                if (parentId != parentItemId)
                                    continue;
                                isDuplicateFound = true;
                                existingScopeItemName = scopeName;
                                break;
                            }

                            Trace.TraceInformation($"Scope item with name {_scopeName} exists but has no permanent definition {existingScopeItem.ScopeItemId}. Replacing");
                            RemoveScopeItem(_tenantScopeItems, existingScopeItem.ScopeItemId);

                        }
                        

                        // Throwing here skips the write, so removals made in the loop are not
                        // saved; only the path below writes them, together with this item's entry.
                        if (isDuplicateFound)
                        {
                            var warningMessage =
                                $"Error creating or editing scope item: \"Data source \'{_scopeName}\' already exists in scope \'{(existingScopeItemName.Equals(itemName) ? itemName : $"{existingScopeItemName}")}\'\"";
                            Trace.TraceWarning($"Trying to add new scope item. {warningMessage}");
                            throw new DuplicateItemException(warningMessage, _scopeName, existingScopeItemId);
                            
                        }

                        Common.Services.TraceHelper.TraceVerbose("No items with the name \'{_scopeName}\' , adding a new one.");

                        RemoveScopeItem(_tenantScopeItems, _tenantScopeItemId);
                        _tenantScopeItems.Add(new TenantScopeItem(_scopeName, _tenantScopeItemId));
                        storage.Write(_tenantScopeItems);
                    }
                }
            }
            finally
            {
                _mutex.ReleaseMutex();
            }

            Common.Services.TraceHelper.TraceVerbose("Exit TenantScopeValidator.Validate");
        }

        private bool IsScopeItemEqualsItemName(TenantScopeItem e)
        {
            return e.TenantName.Equals(_scopeName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
