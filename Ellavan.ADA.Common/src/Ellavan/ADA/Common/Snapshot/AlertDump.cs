/*
 * Enriches a batch of Active Directory change records with object state kept in a property
 * storage, then updates that storage. For each change whose object is in storage, old values are
 * read from the stored snapshot before the snapshot is overwritten with the new values, so each
 * detail ends up with an old side and a new side. Moved and deleted objects also get extra stored
 * properties that the configured lists name. Optional callbacks run before and after each stored
 * object is handled. After the whole batch, ProcessModifiedAndRevertedBack runs, then the omit
 * filter is applied to every change.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.Utils;

namespace Ellavan.ADA.Common.Snapshot
{
    /// <summary>
    /// Builds its per-domain lists and omit filter once, in the constructor; the storage comes from
    /// the caller and is read, updated and pruned here.
    /// </summary>
    public class AlertDump
    {
        /// <summary>
        /// Lists object type and property pairs whose stored values are copied onto moved objects;
        /// _deletedContainer plays the same part for deleted objects.
        /// </summary>
        private readonly IOmitContainer _modifiedContainer;
        private readonly IOmitContainer _deletedContainer;
        private readonly OmitFilter _omitFilter;
        private readonly IObjectPropertiesStorage _storage;

        private Action<ADChangeElem, IObjectPropertiesContext> _onProcessChangingFunc;

        /// <summary>
        /// Called before a stored object's change and context are touched, so the handler sees the
        /// context as stored and the change as received.
        /// </summary>
        public Action<ADChangeElem, IObjectPropertiesContext> OnProcessChangingFunc
        {
            get => _onProcessChangingFunc;
            set => _onProcessChangingFunc = value;
        }

        private Action<ADChangeElem, IObjectPropertiesContext> _onProcessChangedFunc;

        /// <summary>
        /// Called after every update to the change and the context, copied properties included; it
        /// runs only for changes whose object is found in storage.
        /// </summary>
        public Action<ADChangeElem, IObjectPropertiesContext> OnProcessChangedFunc
        {
            get => _onProcessChangedFunc;
            set => _onProcessChangedFunc = value;
        }

        public AlertDump(string domain, IObjectPropertiesStorage storage)
        {
            _storage = storage;
            var containersLoader = new ListContainersLoader(domain, null);
            _modifiedContainer = containersLoader.ModifiedObjectPropertiesContainer();
            _deletedContainer = containersLoader.DeletedObjectPropertiesContainer();

            _omitFilter = new OmitFilter(domain);
        }

        public void ProcessChangesThruAlertDump(IList<ADChangeElem> changes)
        {
            // An empty batch returns at once, so neither the storage nor the omit filter is
            // touched.
            if (changes.Count <= 0)
                return;

            // Storage work runs first, so ProcessModifiedAndRevertedBack and the omit filter get
            // details whose old values are already filled in from storage.
            ProcessModifiedObjects(changes);

            ProcessChangesMethods.ProcessModifiedAndRevertedBack(changes);

            changes.ForEach(_omitFilter.ApplyOmitFilter);
        }

        private void ProcessModifiedObjects(IList<ADChangeElem> changes)
        {
            // The inner catch traces and skips one failing change, such as a malformed
            // strObjectGuid that makes the Guid constructor throw, so the rest of the batch still
            // runs; the outer catch sees only errors from the loop itself and rethrows them.
            try
            {
                foreach (var changeElem in changes)
                {
                    try
                    {
                        // Runs for every change, stored or not, and turns a DistinguishedName
                        // detail into a CanonicalName one before old values are looked up.
                        ProcessExternalChange(changeElem);

                        var objectId = new Guid(changeElem.strObjectGuid);
                        // Only the first stored context is used; a null or empty result leaves the
                        // change with its received values.
                        var objectPropertiesFromStorage = _storage.GetObjectProperties(objectId)?.FirstOrDefault();
                        if (objectPropertiesFromStorage != null)
                        {
                            ProcessObjectFromStorage(changeElem, objectPropertiesFromStorage);

                            // The stored entry is removed only after ProcessObjectFromStorage has
                            // read it, since deleted objects get their properties copied from it
                            // there.
                            if (changeElem.ctChangeType == ChangeType.Deleted)
                            {
                                _storage.Delete(objectId);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError(Properties.Resources.AlertDump_ProcessModifiedObjects_ProcessChanges_, changeElem.strObjectGuid, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(Properties.Resources.AlertDump_ProcessModifiedObjects_ProcessChanges_, ex);
                throw;
            }
        }

        protected void OnProcessChanging(ADChangeElem change, IObjectPropertiesContext context)
        {
            // Reading the delegate once into a local makes the null check and the call act on the
            // same handler.
            var func = OnProcessChangingFunc;
            if (func == null)
                return;

            func(change, context);
        }

        protected void OnProcessChanged(ADChangeElem change, IObjectPropertiesContext context)
        {
            var func = OnProcessChangedFunc;
            if (func == null)
                return;

            func(change, context);
        }

        private void ProcessObjectFromStorage(ADChangeElem changeElem, IObjectPropertiesContext objectPropertiesContext)
        {
            OnProcessChanging(changeElem, objectPropertiesContext);

            // The type is set before the detail loop and before
            // FixPersistentInsufficientPropertyCoverage, which looks up list entries by this type.
            var objType = objectPropertiesContext.GetPropertyValue(kObjectPropertiesContextPropertyNames.ObjType);
            if (!string.IsNullOrEmpty(objType))
                changeElem.strObjectType = ConvertObjClass(objType);

            // The stored SID is in hex form and is converted to string form only when present.
            var objectSid = objectPropertiesContext.GetPropertyValue(kObjectPropertiesContextPropertyNames.ObjectSid);
            if (!string.IsNullOrEmpty(objectSid))
                changeElem.ObjectSid = SidHelper.HexSidToString(objectSid);

            foreach (ADChangeDetails change in changeElem.arrDetails)
            {
                // Fills the old side from the stored value before UpdateContextOldValue overwrites
                // that value with the new one at the end of this iteration; swapping the two calls
                // would make old equal new.
                ConvertPersistentToOld(change, objectPropertiesContext);

                // For a move, ConvertPersistentToOld has just set strOldVal to the stored
                // canonical name, so the object path becomes the unescaped previous path; the
                // stored distinguished name is read here, before it is replaced after the loop.
                if (changeElem.ctChangeType == ChangeType.Moved &&
                    change.strPropName == kObjectPropertyNames.CanonicalName)
                {
                    Trace.TraceInformation(Properties.Resources.AlertDump_ProcessObjectFromStorage_ + changeElem.strObjectPath);
                    changeElem.strObjectPath = Utils.CharacterEscaper.UnescapeString(change.strOldVal);

                    changeElem.PreviousDistinguishedName = objectPropertiesContext.GetPropertyValue(kObjectPropertiesContextPropertyNames.DistinguishedName);
                }

                // A moved object's new ObjectCategory value is used as a key to find its parent in
                // storage, and the parent's id goes into ParentId in "D" format, with hyphens. An
                // empty new value clears ParentId, and a lookup with no match leaves it unchanged.
                if (changeElem.ctChangeType == ChangeType.Moved && change.strPropName.EqualsCaseInsensitive(kObjectPropertyNames.ObjectCategory))
                {
                    if (!string.IsNullOrEmpty(change.strNewValOrigin))
                    {
                        var parentContexts = _storage.GetObjectProperties(change.strNewValOrigin);
                        if (parentContexts.Any())
                        {
                            var parentContext = parentContexts.First();
                            objectPropertiesContext.UpdatePropertyValue(kObjectPropertiesContextPropertyNames.ParentId, parentContext.ObjectId.ToString("D"));
                        }
                    }
                    else
                    {
                        objectPropertiesContext.UpdatePropertyValue(kObjectPropertiesContextPropertyNames.ParentId, string.Empty);
                    }
                }

                UpdateContextOldValue(change, objectPropertiesContext);
            }

            // Written after the loop so that PreviousDistinguishedName above still gets the stored
            // value.
            objectPropertiesContext.UpdatePropertyValue(kObjectPropertiesContextPropertyNames.DistinguishedName, changeElem.DistinguishedName);

            // Only moved and deleted objects get stored properties copied; other change types keep
            // just their details.
            switch (changeElem.ctChangeType)
            {
                case ChangeType.Moved:
                    FixPersistentInsufficientPropertyCoverage(changeElem, objectPropertiesContext, _modifiedContainer);
                    break;
                case ChangeType.Deleted:
                    FixPersistentInsufficientPropertyCoverage(changeElem, objectPropertiesContext, _deletedContainer);
                    break;
            }

            OnProcessChanged(changeElem, objectPropertiesContext);
        }

        private static void ConvertPersistentToOld(ADChangeDetails change, IObjectPropertiesContext objectPropertiesContext)
        {
            // The value is read under strPropName_Full, the same key UpdateContextOldValue writes,
            // so it is the state stored before this change.
            var persValue = objectPropertiesContext.GetPropertyValue(change.strPropName_Full);

            if (!change.bMulti)
            {
                OnConvertPersistentToOldSinglevalued(change, persValue);
                return;
            }

            // Only incremental DN-syntax attributes use the substring-based trimming; other
            // multi-valued attributes use an exact set difference.
            if (change.IncrementalValue && change.ADSyntax == ActiveDirectorySyntax.DN)
            {
                OnConvertPersistentToOldMultivaluedIncremental(change, persValue);
            }
            else
            {
                OnConvertPersistentToOldMultivalued(change, persValue);
            }
        }

        private static void UpdateContextOldValue(ADChangeDetails change, IObjectPropertiesContext objectPropertiesContext)
        {
            // Picks the write rule that matches the read rule in ConvertPersistentToOld: whole
            // replacement, or an incremental merge for incremental DN-syntax values.
            if (!change.IncrementalValue || change.ADSyntax != ActiveDirectorySyntax.DN)
            {
                OnUpdateContext(change, objectPropertiesContext);
            }
            else
            {
                OnUpdateContextIncremental(change, objectPropertiesContext);
            }
        }

        private static void OnUpdateContext(ADChangeDetails change, IObjectPropertiesContext objectPropertiesContext)
        {
            // Stores strNewValOrigin, which the multi-valued conversion leaves as received, so the
            // full new list is kept rather than the difference left in strNewVal.
            objectPropertiesContext.UpdatePropertyValue(change.strPropName_Full, change.strNewValOrigin);
        }

        private static void OnUpdateContextIncremental(ADChangeDetails change, IObjectPropertiesContext objectPropertiesContext)
        {
            var objchanges = objectPropertiesContext.GetPropertyValue(change.strPropName_Full);
            // With nothing stored yet, the new values become the stored value as they are.
            if (string.IsNullOrEmpty(objchanges))
            {
                objectPropertiesContext.UpdatePropertyValue(change.strPropName_Full, change.strNewVal);
                return;
            }

            var builder = new StringBuilder();
            // Keeps stored entries not found in strOldVal, then adds new entries not found in the
            // stored text as first read; the tests are case-insensitive substring checks. Example:
            // stored "CN=A;CN=B", old "CN=A", new "CN=C" gives "CN=B;CN=C".
            if (!string.IsNullOrEmpty(change.strOldVal))
            {
                foreach (var val in objchanges.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToArray())
                {
                    if (change.strOldVal.Contains(val, StringComparison.OrdinalIgnoreCase))
                        continue;

                    if (builder.Length > 0)
                        builder.Append(';');

                    builder.Append(val);
                }
            }
            else
            {
                // With no removed values, the stored text is kept whole, empty entries included.
                builder.Append(objchanges);
            }

            if (!string.IsNullOrEmpty(change.strNewVal))
            {
                foreach (var val in change.strNewVal.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (objchanges.Contains(val, StringComparison.OrdinalIgnoreCase))
                        continue;

                    if (builder.Length > 0)
                        builder.Append(';');

                    builder.Append(val);
                }
            }

            objectPropertiesContext.UpdatePropertyValue(change.strPropName_Full, builder.ToString());
        }

        /// <summary>
        /// Trims incremental DN values against the stored text: new values already stored are
        /// dropped, and old values are kept only if stored. Example: stored "CN=A;CN=B", new
        /// "CN=B;CN=C", old "CN=A;CN=D" gives new "CN=C" and old "CN=A". A null stored value counts
        /// as empty; strNewVal and strOldVal must not be null.
        /// </summary>
        private static void OnConvertPersistentToOldMultivaluedIncremental(ADChangeDetails change, string persistentValue)
        {
            persistentValue = persistentValue ?? string.Empty;
            var builder = new StringBuilder();

            foreach (var val in change.strNewVal.Split(new []{';'}, StringSplitOptions.RemoveEmptyEntries))
            {
                if (persistentValue.Contains(val, StringComparison.OrdinalIgnoreCase))
                    continue;

                if (builder.Length > 0)
                    builder.Append(';');

                builder.Append(val);
            }
            // Both new fields get the trimmed list, so the later merge adds only entries not
            // already stored.
            change.strNewValOrigin = change.strNewVal = builder.ToString();

            // The builder is cleared and reused for the old side.
            builder.Length = 0;
            foreach (var val in change.strOldVal.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!persistentValue.Contains(val, StringComparison.OrdinalIgnoreCase))
                    continue;

                if (builder.Length > 0)
                    builder.Append(';');

                builder.Append(val);
            }
            change.strOldVal = change.strOldValOrigin = change.strOldVal_Full = builder.ToString();
        }

        private static void OnConvertPersistentToOldMultivalued(ADChangeDetails change, string persistentValue)
        {
            // Exact, case-sensitive set difference between the received list and the stored list,
            // and Except also drops duplicates. Example: new "a;b;c" and stored "b;c;d" give new
            // "a" and old "d", while the old origin fields keep "b;c;d" whole.
            var newValues = change.strNewValOrigin.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            var persistentValues = !string.IsNullOrEmpty(persistentValue)
                ? persistentValue.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                : new string[0];

            change.strNewVal = string.Join(";", newValues.Except(persistentValues).ToArray());
            change.strOldVal = string.Join(";", persistentValues.Except(newValues).ToArray());
            change.strOldValOrigin = change.strOldVal_Full = persistentValue;
        }

        /// <summary>
        /// For a single value, the stored value becomes the old value as is, null included.
        /// </summary>
        private static void OnConvertPersistentToOldSinglevalued(ADChangeDetails change, string persistentValue)
        {
            change.strOldVal = persistentValue;
            change.strOldValOrigin = persistentValue;
            change.strOldVal_Full = persistentValue;
        }

        /// <summary>
        /// Adds each stored property that the change does not already carry, whose type and name
        /// pair is in the given list and whose value is non-empty; values are unescaped as they are
        /// added.
        /// </summary>
        private static void FixPersistentInsufficientPropertyCoverage(ADChangeElem changeElem,
            IObjectPropertiesContext objectPropertiesContext,
            IOmitContainer container)
        {
            foreach (var oldObj in objectPropertiesContext)
            {
                // Properties already on the change keep their received values.
                if (changeElem.htRWObjProps.ContainsKey(oldObj.Key))
                    continue;

                var objPropName = oldObj.Key;
                if (!container.Contains(EllaVanListsUtils.CreateObjectPropertiesString(changeElem.strObjectType, objPropName)))
                    continue;

                if (string.IsNullOrEmpty(oldObj.Value))
                    continue;

                changeElem.htRWObjProps.Add(objPropName, new ADProp(objPropName, Utils.CharacterEscaper.UnescapeString(oldObj.Value)));
            }
        }

        private static void ProcessExternalChange(ADChangeElem changeElem)
        {
            // Only the first DistinguishedName detail, matched case-insensitively, is rewritten;
            // without one the change is left as it is.
            ADChangeDetails change = null;
            foreach (ADChangeDetails changeElemArrDetail in changeElem.arrDetails)
            {
                if (!changeElemArrDetail.strPropName.EqualsCaseInsensitive(kObjectPropertyNames.DistinguishedName))
                    continue;

                change = changeElemArrDetail;
                break;
            }

            if (change == null)
                return;

            // The detail is renamed in place, so the later lookup reads the stored canonical name
            // instead of a distinguished name.
            change.strPropName = kObjectPropertyNames.CanonicalName;
            change.strPropName_Full = change.strPropName;

            change.strNewVal = Utils.CharacterEscaper.EscapeString(changeElem.strObjectPath_New);
            change.strNewValOrigin = change.strNewVal;
            // strOldVal is escaped while strOldValOrigin keeps the raw path; for objects found in
            // storage, ConvertPersistentToOld replaces both.
            change.strOldVal = Utils.CharacterEscaper.EscapeString(changeElem.strObjectPath);
            change.strOldValOrigin = changeElem.strObjectPath;
        }

        /// <summary>
        /// Returns the last non-empty segment of a semicolon-separated class list:
        /// "top;person;user;" gives "user". If trimming or cutting throws, a warning is traced and
        /// the starting value of convert is returned.
        /// </summary>
        private static string ConvertObjClass(string source)
        {
            var convert = Ellavan.Common.ActiveDirectory.ActiveDirectorySchema.UnmarshalObjectClass;

            try
            {
                var input = source.TrimEnd(';');

                if (input.Contains(";"))
                {
                    input = input.Substring(input.LastIndexOf(";", StringComparison.Ordinal) + 1);
                }

                convert = input;
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(Properties.Resources.AlertDump_ConvertObjClass, ex.ToString());
            }

            return convert;
        }
    }
}
