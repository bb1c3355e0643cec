/*
 * Builds a report of Group Policy changes between two GPO backup snapshots, and also parses,
 * serializes and diffs single GPOs for IGpReportReader callers. Compare loads the omit list and
 * reads each snapshot's gplist index into BACKUPEDGPO entries. It then runs three passes that
 * match entries by GUID: GPOs only in the new snapshot become Added, GPOs only in the old one
 * become Deleted, and GPOs in both are parsed and diffed as Modified. Diffing matches containers
 * by path and headers, then compares the settings inside them, and drops any setting whose columns
 * hit the omit list. GPOs whose backup fails to parse are kept in bad_dumpsHT for
 * UpdateErrorString.
 */
#pragma warning disable 1591

namespace Ellavan.ADA.GroupPolicy
{
    using System;
    using Ellavan.ADA.GroupPolicy.Properties;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;

    using Ellavan.ADA.AuditDataModel;
    using Ellavan.ADA.Common;
    using Ellavan.ADA.Common.Data;
    using Ellavan.ADA.Common.EllavanLists;
    using Ellavan.ADA.Common.Registry;
    using Ellavan.ADA.GroupPolicy.ObjectParsing;
    using Ellavan.Common.Services.Threading;

    /// <summary>
    /// State set by one call carries over into later calls on the same instance: the omit list and
    /// the parser choice are loaded once and then cached, and bad_dumpsHT is never cleared in this
    /// class.
    /// </summary>
    public class GPChangeBuilder : IGpReportReader
    {
        #region Fields

        /// <summary>
        /// Omit list loaded by InitWildcardFilter. IsSettingInWildcards dereferences it, so each
        /// entry point that compares settings loads it first.
        /// </summary>
        private IOmitContainer _omitContainers;

        /// <summary>
        /// Defaults to the old parser and stays true when the registry read fails.
        /// </summary>
        private bool _useOldVersion = true;

        /// <summary>
        /// Guards the one-time registry read in UseOldVersionParseAlgorithm. It is set even after a
        /// failed read, so a failure is not retried.
        /// </summary>
        private bool _isInitialized;

        private string _domainName;

        private ICancellationToken _cancellationToken;
        private GPSnapshotsList gplist;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the GPChangeBuilder class
        /// </summary>
        /// <param name="domainName">Domain</param>
        public GPChangeBuilder(string domainName, ICancellationToken cancellationToken = null)
        {
            // The domain is passed on to the omit-list loader, to the GPO filter file lookup and
            // to every ParseGPO call.
            this._domainName = domainName;
            // Optional; when null, RunCancellationOperations never throws.
            this._cancellationToken = cancellationToken;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Joins the given folder with a file name taken from resources; it touches no files
        /// itself.
        /// </summary>
        public static string GetGPBackupEmergencyFilePath(string path)
        {
            return Path.Combine(path, Resources.GetResource("EmergencyTempGPOBackupFileName"));
        }

        private void InitWildcardFilter()
        {
            // Loads the list at most once per instance, so a later change to the omit list is not
            // picked up by this builder.
            if (this._omitContainers == null)
            {
                var loader = new ListContainersLoader(_domainName, null);
                this._omitContainers = loader.GroupPolicyOmitContainer();
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Linear search that compares parsed Guid values rather than strings, so two GUID strings
        /// that differ only in letter case or surrounding braces still match. A GUID string that is
        /// not a valid Guid makes the Guid constructor throw FormatException. Returns null when no
        /// entry matches.
        /// </summary>
        private BACKUPEDGPO GetGpoByID(BACKUPEDGPO name, ArrayList arr)
        {
            foreach (BACKUPEDGPO item in arr)
            {
                if (new Guid(item.m_strGUID).Equals(new Guid(name.m_strGUID)))
                {
                    return item;
                }
            }
            return null;
        }

        public bool UseOldVersionParseAlgorithm
        {
            get
            {
                if (!this._isInitialized)
                {
                    try
                    {
                        // Version 6 in the registry selects the old parsing algorithm; any other
                        // value selects the new one.
                        this._useOldVersion = Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.GPOParserVersion == 6;
                    }
                    catch (Exception ex)
                    {
                        this._useOldVersion = true;
                        Trace.TraceWarning("Failed to read registry values", ex);
                    }

                    _isInitialized = true;
                }

                return this._useOldVersion;
            }
        }

        /// <summary>
        /// Handles GPOs present in both snapshots. Each old entry is looked up by GUID in the new
        /// list, and matched pairs are parsed from their backups and diffed. An element is added to
        /// the report only when at least one container changed. Old entries with no match are left
        /// to RemoveGPOElems.
        /// </summary>
        private void CompareGPOss(ArrayList oldname, ArrayList newname, GPChanges report)
        {
            GPChangeElem elem;
            int ffff = 0;
            BACKUPEDGPO new_gpo = null;
            foreach (BACKUPEDGPO old_gpo in oldname)
            {
                Trace.TraceInformation("Comparing : " + old_gpo.m_strDisplayName);

                new_gpo = GetGpoByID(old_gpo, newname);

                if (new_gpo != null)
                {
                    elem = new GPChangeElem();
                    elem.ctChangeType = ChangeType.Modified;
                    elem.strGPODisplayName = new_gpo.m_strDisplayName;
                    // The GUID is taken from the old entry, which equals the new one as a Guid.
                    elem.strGPOGuid = old_gpo.m_strGUID;
                  
                    GPOStruct oldGPO_Parsed = null;
                    GPOStruct newGPO_Parsed = null;

                    try
                    {
                        // The old backup is parsed first, so if it throws, newGPO_Parsed also
                        // stays null and the failure is filed under the old entry below.
                        oldGPO_Parsed = ParseGPO.GetGPOStruct(old_gpo.m_strBackupDir + Resources.GetResource("MachineFile"), old_gpo.m_strDisplayName, this.UseOldVersionParseAlgorithm, _domainName);
                        newGPO_Parsed = ParseGPO.GetGPOStruct(new_gpo.m_strBackupDir + Resources.GetResource("MachineFile"), new_gpo.m_strDisplayName, this.UseOldVersionParseAlgorithm, _domainName);
                        // The display name from the new backup's attributes replaces the name from
                        // the gplist index when it is present.
                        elem.strGPODisplayName =
                            newGPO_Parsed.Attributes.ContainsKey(Resources.GetResource("Attribute")) ? (string)newGPO_Parsed.Attributes[Resources.GetResource("Attribute")] : elem.strGPODisplayName;
                    }
                    catch (Exception e)
                    {
                        string message = Resources.GetResource("ErrorWhileCompareFiles");
                        Trace.TraceError(message, old_gpo.m_strGUID, old_gpo.m_strBackupDir, new_gpo.m_strGUID, new_gpo.m_strBackupDir);
                        message = Resources.GetResource("ErrorDetailsFormat");
                        Trace.TraceError(message, e.ToString());
                    }

                    if (oldGPO_Parsed != null && newGPO_Parsed != null)
                    {
                        CompareGPOStruct(oldGPO_Parsed, newGPO_Parsed, elem);
                        if (elem.arrGPChangeContainer.Count > 0)
                        {
                            report.changes.Add(elem);
                        }
                    }
                    else if (oldGPO_Parsed == null)
                    {
                        // The failure is keyed by the GPO that failed to parse, with its
                        // counterpart from the other snapshot as the value, so these pairs are the
                        // ones UpdateErrorString reports. The Contains check keeps Hashtable.Add
                        // from throwing on a duplicate key.
                        if (!this.bad_dumpsHT.Contains(old_gpo))
                        {
                            this.bad_dumpsHT.Add(old_gpo, new_gpo);
                        }
                    }
                    else if (newGPO_Parsed == null)
                    {
                        if (!this.bad_dumpsHT.Contains(new_gpo))
                        {
                            this.bad_dumpsHT.Add(new_gpo, old_gpo);
                        }
                    }
                }
                // Called once per GPO, with a counter that starts at zero in each pass.
                GPSnapshot.RunGCCollector(ref ffff, false);

            }
        }

        /// <summary>
        /// Handles GPOs present only in the new snapshot. Each becomes an Added element whose
        /// containers are all filled in as Added by GetCurrentGPOObjectForSoloElem. Unlike in the
        /// Modified pass, the element is put in the report whenever parsing succeeds, even if every
        /// setting was omitted.
        /// </summary>
        private void AddNewElems(ArrayList oldname, ArrayList newname, GPChanges report)
        {
            GPChangeElem elem;
            int ffff = 0;
            foreach (BACKUPEDGPO new_gpo in newname)
            {
                if (this.GetGpoByID(new_gpo, oldname) == null)
                {
                    elem = new GPChangeElem();
                    elem.ctChangeType = ChangeType.Added;
                    elem.strGPODisplayName = new_gpo.m_strDisplayName;
                    elem.strGPOGuid = new_gpo.m_strGUID;

                    if (this.GetCurrentGPOObjectForSoloElem(elem, new_gpo, ChangeType.Added) != null)
                    {
                        report.changes.Add(elem);
                    }
                    else
                    {
                        // A parse failure is recorded with a null value, so UpdateErrorString
                        // skips it.
                        if (!this.bad_dumpsHT.Contains(new_gpo))
                        {
                            this.bad_dumpsHT.Add(new_gpo, null);
                        }
                    }
                }
                GPSnapshot.RunGCCollector(ref ffff, false);
            }
        }

        /// <summary>
        /// Mirror of AddNewElems for GPOs present only in the old snapshot; their whole content is
        /// reported as Deleted.
        /// </summary>
        private void RemoveGPOElems(ArrayList oldname, ArrayList newname, GPChanges report)
        {
            GPChangeElem elem;
            int ffff = 0;
            foreach (BACKUPEDGPO old_gpo in oldname)
            {
                if (this.GetGpoByID(old_gpo, newname) == null)
                {
                    elem = new GPChangeElem();
                    elem.ctChangeType = ChangeType.Deleted;
                    elem.strGPODisplayName = old_gpo.m_strDisplayName;
                    elem.strGPOGuid = old_gpo.m_strGUID;

                    if (this.GetCurrentGPOObjectForSoloElem(elem, old_gpo, ChangeType.Deleted) != null)
                    {
                        report.changes.Add(elem);
                    }
                    else
                    {
                        if (!this.bad_dumpsHT.Contains(old_gpo))
                        {
                            this.bad_dumpsHT.Add(old_gpo, null);
                        }
                    }
                }
                GPSnapshot.RunGCCollector(ref ffff, false);
            }
        }

        /// <summary>
        /// Interface entry for a GPO that exists in one snapshot only: it fills elem with every
        /// setting as Added or Deleted. Parse errors are swallowed in
        /// GetCurrentGPOObjectForSoloElem, so any failure surfaces here as a GpReportParseException
        /// carrying the GUID and the backup folder.
        /// </summary>
        public void ReadChanges(GPChangeElem elem, BACKUPEDGPO oldPolicy, Ellavan.ADA.AuditDataModel.ChangeType type)
        {
            this.InitWildcardFilter();
            var res = this.GetCurrentGPOObjectForSoloElem(elem, oldPolicy, type);
            if (res == null)
            {
                throw new GpReportParseException(elem.strGPOGuid, oldPolicy.m_strBackupDir);
            }
        }

        /// <summary>
        /// Parses both backups and diffs them into elem. Unlike the solo overload, exceptions from
        /// ParseGPO pass straight to the caller; the null check covers a parse that returns no
        /// struct. The display name ends up taken from the new policy because that policy is parsed
        /// second.
        /// </summary>
        public void ReadChanges(GPChangeElem elem, BACKUPEDGPO oldPolicy, BACKUPEDGPO newPolicy)
        {
            this.InitWildcardFilter();

            GPOStruct oldGPOStruct = this.GetCurrentGPOObject(elem, oldPolicy);
            GPOStruct newGPOStruct = this.GetCurrentGPOObject(elem, newPolicy);

            if (oldGPOStruct == null || newGPOStruct == null)
            {
                throw new GpReportParseException(elem.strGPOGuid, newPolicy.m_strBackupDir);
            }

            this.CompareGPOStruct(oldGPOStruct, newGPOStruct, elem);
        }

        /// <summary>
        /// Parses one backup, keeps only the containers whose Path satisfies conditionFunc, and
        /// returns the DataContractSerializer XML bytes. The byte-array ReadChanges overload
        /// accepts these bytes, so two saved results can be diffed later without the backup
        /// folders. As a side effect, elem's display name is updated.
        /// </summary>
        public byte[] SaveToStream(GPChangeElem elem, BACKUPEDGPO policy, Func<string, bool> conditionFunc)
        {
            this.InitWildcardFilter();
            var result = this.GetCurrentGPOObject(elem, policy);
            if (result == null)
            {
                throw new GpReportParseException(elem.strGPOGuid, policy.m_strBackupDir);
            }

            // Filtering happens before serialization, so containers dropped here show up as Added
            // or Deleted if this struct is later compared against an unfiltered one.
            result.Elements = result.Elements.Where(r => conditionFunc(r.Path)).ToList();

            return SerializeGpo(result);
        }

        /// <summary>
        /// Serializes with a DataContractSerializer for GPOStruct; Deserialize uses the same type,
        /// so the bytes round-trip.
        /// </summary>
        private byte[] SerializeGpo(GPOStruct gpo)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(GPOStruct));
                serializer.WriteObject(ms, gpo);
                return ms.ToArray();
            }
        }


        /// <summary>
        /// The as cast yields null instead of throwing when the object read is not a GPOStruct, and
        /// the caller checks for that null.
        /// </summary>
        private GPOStruct Deserialize(byte[] gpo)
        {
            using (MemoryStream ms = new MemoryStream(gpo))
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(GPOStruct));
                return serializer.ReadObject(ms) as GPOStruct;
            }
        }

        /// <summary>
        /// Diffs two GPOs stored by SaveToStream. No backup folder is known here, so the exception
        /// carries an empty path.
        /// </summary>
        public void ReadChanges(GPChangeElem elem, byte[] oldPolicy, byte[] newPolicy)
        {
            this.InitWildcardFilter();
            GPOStruct oldGPOStruct = this.Deserialize(oldPolicy);
            GPOStruct newGPOStruct = this.Deserialize(newPolicy);

            if (oldGPOStruct == null || newGPOStruct == null)
            {
                throw new GpReportParseException(elem.strGPOGuid, string.Empty);
            }

            this.CompareGPOStruct(oldGPOStruct, newGPOStruct, elem);
        }

        /// <summary>
        /// Parses one GPO and diffs it against an empty GPOStruct, so every container comes out
        /// one-sided. Any exception from parsing is swallowed and shows only as a null return,
        /// which callers treat as a parse failure.
        /// </summary>
        private GPOStruct GetCurrentGPOObjectForSoloElem(GPChangeElem elem, BACKUPEDGPO policy, ChangeType type)
        {
            GPOStruct gpoStruct = null;

            try
            {
                var temp = this.GetCurrentGPOObject(elem, policy);
                gpoStruct = temp;
            }
            catch
            {
            }

            if (!(gpoStruct is null))
            {
                // CompareGPOStruct treats its first argument as the before side and its second as
                // the after side. For Added, the empty struct goes first, so every parsed
                // container stays unvisited and is reported as Added. For Deleted, the parsed
                // struct goes first and each of its containers falls into the Deleted branch.
                GPOStruct newGPOStr = (type == ChangeType.Added) ? new GPOStruct() : gpoStruct;
                GPOStruct oldGPOStr = (type == ChangeType.Added) ? gpoStruct : new GPOStruct();
                this.CompareGPOStruct(newGPOStr, oldGPOStr, elem);
            }

            return gpoStruct;
        }

        /// <summary>
        /// Reads the machine file under the backup folder with the parser chosen by
        /// UseOldVersionParseAlgorithm. It overwrites elem's display name with the parsed name
        /// attribute when the GPO carries one. The file name is appended by plain concatenation,
        /// not Path.Combine, so any separator has to come from m_strBackupDir or the resource
        /// value. Exceptions from ParseGPO are not caught here.
        /// </summary>
        private GPOStruct GetCurrentGPOObject(GPChangeElem elem, BACKUPEDGPO policy)
        {
            var gpoStruct = ParseGPO.GetGPOStruct(policy.m_strBackupDir + Resources.GetResource("MachineFile"), policy.m_strDisplayName, this.UseOldVersionParseAlgorithm, _domainName);
            elem.strGPODisplayName = gpoStruct.Attributes.ContainsKey(Resources.GetResource("Attribute")) ? (string)gpoStruct.Attributes[Resources.GetResource("Attribute")] : elem.strGPODisplayName;
            return gpoStruct;
        }

        /// <summary>
        /// Diffs the settings of one matched container pair into changeContainer, with gpoPack1 as
        /// the before side and gpoPack2 as the after side. Matched after-side settings are flagged
        /// as visited, so the second loop can report the rest as Added. Results are appended as all
        /// added, then all removed, then all modified.
        /// </summary>
        private void TestContainers(GPOContainer gpoPack1, GPOContainer gpoPack2, GPChangeContainer changeContainer)
        {
            GPChangeDetails changeDetails;
            int col;

            List<GPChangeDetails> added = new List<GPChangeDetails>();
            List<GPChangeDetails> removed = new List<GPChangeDetails>();
            List<GPChangeDetails> modified = new List<GPChangeDetails>();

            foreach (GPOSetting setting in gpoPack1.Settings)
            {
                GPOSetting settingPack2;

                // Link containers are matched with GetSimilarGPOLink; this path check ignores
                // case.
                if (string.Equals(gpoPack1.Path, Resources.GetResource("gpLink"), StringComparison.OrdinalIgnoreCase))
                {
                    settingPack2 = gpoPack2.GetSimilarGPOLink(setting);
                }
                else
                {
                    settingPack2 = gpoPack2.GetSimilarSetting_NotVisited(setting);
                }

                if (settingPack2 == null)
                {
                    // Omission is checked against the before side's columns for deletions, but
                    // against the after side's columns for modifications.
                    if (IsSettingInWildcards(setting, this._omitContainers))
                    {
                        continue;
                    }

                    changeDetails = new GPChangeDetails();
                    changeDetails.ctChangeType = ChangeType.Deleted;
                    // Column 0 is the setting's name and columns 1 onward are its values. For
                    // example, columns ["Name", "A", "B"] give strName "Name" and Value ["A",
                    // "B"], while a setting with no columns gives an empty name and no values.
                    changeDetails.strName = setting.Columns.Count > 0 ? setting.Columns[0] : string.Empty;

                    for (int i = 1; i < setting.Columns.Count; i++)
                    {
                        changeDetails.Value.Add(setting.Columns[i]);
                    }

                    removed.Add(changeDetails);
                    continue;
                }

                // The setting is marked even when it is unchanged or omitted below, so it is never
                // reported as Added.
                settingPack2.VisitedOnCompare = true;

                //если настройки отличаются, записываем в результат изменений
                if (!settingPack2.IsEqualTo(setting))
                {
                    if (IsSettingInWildcards(settingPack2, _omitContainers))
                    {
                        continue;
                    }

                    GPChangeDetails detailsTemp = new GPChangeDetails();
                    detailsTemp.ctChangeType = ChangeType.Modified;
                    detailsTemp.strName = settingPack2.Columns.Count > 0 ? settingPack2.Columns[0] : string.Empty;

                    // A LinkState change in the link container is left out of the report. This
                    // path comparison is ordinal and case-sensitive, unlike the one at the top of
                    // the loop.
                    if (string.Compare(changeContainer.Path, Resources.GetResource("gpLink")) != 0 || string.Compare(detailsTemp.strName, Resources.GetResource("LinkState")) != 0)
                    {
                        for (col = 1; col < settingPack2.Columns.Count; col++)
                        {
                            detailsTemp.Value.Add(settingPack2.Columns[col]);
                        }

                        for (col = 1; col < setting.Columns.Count; col++)
                        {
                            detailsTemp.OldValue.Add(setting.Columns[col]);
                        }

                        modified.Add(detailsTemp);
                    }
                }
            }

            // After-side settings that no before-side setting matched are new.
            foreach (GPOSetting setting in gpoPack2.Settings)
            {
                if (!setting.VisitedOnCompare)
                {
                    if (IsSettingInWildcards(setting, _omitContainers))
                    {
                        continue;
                    }

                    changeDetails = new GPChangeDetails();
                    changeDetails.ctChangeType = ChangeType.Added;
                    changeDetails.strName = setting.Columns.Count > 0 ? setting.Columns[0] : string.Empty;

                    for (int i = 1; i < setting.Columns.Count; i++)
                    {
                        changeDetails.Value.Add(setting.Columns[i]);
                    }

                    added.Add(changeDetails);
                }
            }

            if (added.Count > 0)
            {
                changeContainer.arrGPChangeDetails.AddRange(added);
            }

            if (removed.Count > 0)
            {
                changeContainer.arrGPChangeDetails.AddRange(removed);
            }

            if (modified.Count > 0)
            {
                changeContainer.arrGPChangeDetails.AddRange(modified);
            }
        }

        /// <summary>
        /// Returns true when any column matches any key of filter under
        /// AD_Utils.IsInWildcardsWithMultiline. Only the keys are used, and an empty filter gives
        /// false.
        /// </summary>
        public static bool IsSettingInWildcards(GPOSetting gs, Hashtable filter)
        {
            return gs.Columns.Exists(c =>
            {
                bool test = false;

                foreach (DictionaryEntry de in filter)
                {
                    test = AD_Utils.IsInWildcardsWithMultiline(c, de.Key.ToString());

                    if (test)
                    {
                        break;
                    }
                }

                return test;
            });
        }

        /// <summary>
        /// Same test against an IOmitContainer. With a null container, any setting that has columns
        /// causes a NullReferenceException, which is why callers load _omitContainers first.
        /// </summary>
        public static bool IsSettingInWildcards(GPOSetting gs, IOmitContainer omitContainer)
        {
            return gs.Columns.Exists(c => omitContainer.Contains(c));
        }

        /// <summary>
        /// Builds one formatted line per failed GPO recorded by CompareGPOss. Entries with a null
        /// value, which come from AddNewElems and RemoveGPOElems, are skipped. Returns an empty
        /// string when nothing remains.
        /// </summary>
        public string UpdateErrorString()
        {
            string errorString = string.Empty;

            foreach (DictionaryEntry de in bad_dumpsHT)
            {
                if (de.Value == null)
                {
                    continue;
                }

                errorString += string.Format(Resources.GetResource("ErrorStringFormat"), ((BACKUPEDGPO)de.Key).m_strDisplayName, ((BACKUPEDGPO)de.Key).m_strGUID, ((BACKUPEDGPO)de.Key).m_strBackupDir);
            }

            return errorString;
        }
      
        /// <summary>
        /// Diffs two parsed GPOs into elem, with gpoPackage1 as the before side and gpoPackage2 as
        /// the after side. Matched container pairs go to TestContainers and are added only if a
        /// setting changed. Unmatched before containers become Deleted and unvisited after
        /// containers become Added, each with all their non-omitted settings. These one-sided
        /// containers are added even when every one of their settings was omitted.
        /// </summary>
        private void CompareGPOStruct(GPOStruct gpoPackage1, GPOStruct gpoPackage2, GPChangeElem elem)
        {
            
            //проходим по контейнерам первого пакета                                       
            foreach (GPOContainer gpoContainer in gpoPackage1.Elements)
            {
                //определяем аналог контейнера в ходовом
                var similarContainer = gpoPackage2.GetElementByPathAndHeaders(gpoContainer, false);

                if (similarContainer != null)
                {
                    //если контейнер был обнаружен, сохраняем в нём изменения в новом контейнере GPChangeContainer
                    similarContainer.VisitedOnCompare = true;

                    GPChangeContainer changeContainer = new GPChangeContainer();
                    changeContainer.ctChangeType = ChangeType.Modified;
                    // The change container takes its path and headers from the after side.
                    changeContainer.Path = similarContainer.Path;
                    changeContainer.Headers = similarContainer.Headers;

                    TestContainers(gpoContainer, similarContainer, changeContainer);

                    if (changeContainer.arrGPChangeDetails.Count > 0)
                    {
                        elem.arrGPChangeContainer.Add(changeContainer);
                    }
                }
                else 
                {
                    GPChangeContainer changeContainer = new GPChangeContainer();
                    changeContainer.ctChangeType = ChangeType.Deleted;
                    changeContainer.Path = gpoContainer.Path;
                    changeContainer.Headers = gpoContainer.Headers;

                    foreach (var change in gpoContainer.Settings)
                    {
                        if (IsSettingInWildcards(change, this._omitContainers))
                        {
                            continue;
                        }
                        var settingChange = new GPChangeDetails();
                        changeContainer.arrGPChangeDetails.Add(settingChange);

                        settingChange.strName = change.Columns.Count > 0 ? change.Columns[0] : string.Empty;
                        settingChange.ctChangeType = ChangeType.Deleted;

                        for (int i = 1; i < change.Columns.Count; i++)
                        {
                            settingChange.Value.Add(change.Columns[i]);
                        }
                    }

                    elem.arrGPChangeContainer.Add(changeContainer);
                }
            }

            // Relies on the flags set in the first loop. The flags are not cleared here, so a
            // struct already used in one comparison would hide its marked containers from this
            // pass in a later one.
            foreach (var foundContainer in gpoPackage2.Elements)
            {
                if (foundContainer.VisitedOnCompare)
                {
                    continue;
                }

                GPChangeContainer changeContainer = new GPChangeContainer();
                changeContainer.ctChangeType = ChangeType.Added;
                changeContainer.Path = foundContainer.Path;
                changeContainer.Headers = foundContainer.Headers;

                foreach (var change in foundContainer.Settings)
                {
                    if (IsSettingInWildcards(change, this._omitContainers))
                    {
                        continue;
                    }
                    var settingChange = new GPChangeDetails();
                    changeContainer.arrGPChangeDetails.Add(settingChange);

                    settingChange.strName = change.Columns.Count > 0 ? change.Columns[0] : string.Empty;
                    settingChange.ctChangeType = ChangeType.Added;

                    for (int i = 1; i < change.Columns.Count; i++)
                    {
                        settingChange.Value.Add(change.Columns[i]);
                    }
                }

                elem.arrGPChangeContainer.Add(changeContainer);
            }
        }

        #region IGpReportReader

        //не интерфейсная реализация, с одним параметром возвращает список объектов политики
        public ArrayList GetGPOs(string strPath)
        {
            BACKUPEDGPO struct1;
            GPSnapshotsList snapshotsList;
            // Each name in the snapshot's gplist index becomes a BACKUPEDGPO. Its GUID comes from
            // the index, and its backup folder is the GUID-named subfolder of the folder named by
            // the GrPolBkp resource. Names matching the GPO filter are left out.
            ArrayList arrReturn = new System.Collections.ArrayList();
            // The filter table is loaded only while it is empty; CompareGPOs fills it before
            // calling here.
            if (this.ht_Filter.Count == 0)
            {
                PropertyNamesProcessor.OmitElementsToHash(PropertyNamesProcessor.GetFilePathByExecModule(Microsoft.Win32.CEOption.FilterGPOString, _domainName), this.ht_Filter);
            }
            string gptDir, gptFile;

            gptDir = System.IO.Path.Combine(strPath, Resources.GetResource("GrPolBkp"));
            gptFile = System.IO.Path.Combine(gptDir, Resources.GetResource("gplist"));
            if (System.IO.File.Exists(gptFile))
            {
                snapshotsList = new GPSnapshotsList(gptFile);
                snapshotsList.Load();
                foreach (var item in snapshotsList.GetGPNames())
                {
                    struct1 = new BACKUPEDGPO();
                    struct1.m_strDisplayName = item;
                    struct1.m_strGUID = snapshotsList.dic[item]; 
                    struct1.m_strBackupDir = System.IO.Path.Combine(gptDir, snapshotsList.dic[item]);
                    if (!IsGPOInWildcards(struct1.m_strDisplayName, this.ht_Filter))
                    {
                        arrReturn.Add(struct1);
                    }
                }
            }
            else
            {
                // A missing index is only traced, so the snapshot counts as having no GPOs and
                // every GPO on the other side is reported as Added or Deleted.
                System.Diagnostics.Trace.TraceWarning("GPO path file was not found: " + gptFile + " . Please, check file exists and try again");
            }
            return arrReturn;
        }

        /// <summary>
        /// Trims both the name and the pattern. An exception from IsInWildcards for one key counts
        /// as no match and the loop moves on. Returns false for an empty filter.
        /// </summary>
        public static bool IsGPOInWildcards(string gpo_DisplayName, System.Collections.Hashtable filter)
        {
            bool blnIsGPOInWCards = false;
            DictionaryEntry val1 = new DictionaryEntry();
            foreach (DictionaryEntry val1_loopVariable in filter)
            {
                val1 = val1_loopVariable;
                try
                {
                    blnIsGPOInWCards = AD_Utils.IsInWildcards(gpo_DisplayName.Trim(), val1.Key.ToString().Trim());
                }
                catch
                {
                }
                if (blnIsGPOInWCards)
                {
                    break;
                }
            }
            return blnIsGPOInWCards;
        }

        #endregion
        #endregion

        /// <summary>
        /// Keyed by the GPO entry that failed to parse. The value is the matching entry from the
        /// other snapshot, or null for GPOs present on one side only.
        /// </summary>
        public Hashtable bad_dumpsHT = new Hashtable();

        /// <summary>
        /// GPO display-name patterns read from the filter file; only the keys are used.
        /// </summary>
        private Hashtable ht_Filter = new Hashtable();

        private List<BACKUPEDGPO> _newGpo = new List<BACKUPEDGPO>();
        /// <summary>
        /// Runs a full snapshot comparison: it refreshes the name filter, reads both indexes, runs
        /// the added, deleted and modified passes, and traces the report's counts. Cancellation is
        /// checked only before each pass, not inside one, so a long pass runs to its end.
        /// </summary>
        private void CompareGPOs(string strDirBase, string strDirCurrent, GPChanges report)
        {
            this._newGpo = new List<BACKUPEDGPO>();
            PropertyNamesProcessor.OmitElementsToHash(PropertyNamesProcessor.GetFilePathByExecModule(Microsoft.Win32.CEOption.FilterGPOString, _domainName), this.ht_Filter);
            
            ArrayList arrOld = this.GetGPOs(strDirBase);
            ArrayList arrNew = this.GetGPOs(strDirCurrent);
            bool old, current;
            string old_string = string.Empty;
            string current_string = string.Empty;
            foreach (BACKUPEDGPO item in this._newGpo)
            {
                old = arrOld.Contains(item);
                if(old)
                        old_string = ((BACKUPEDGPO)arrOld[arrOld.IndexOf(item)]).m_strGUID;
                current = arrNew.Contains(item);
                if (current)
                    current_string = ((BACKUPEDGPO)arrNew[arrNew.IndexOf(item)]).m_strGUID;
                if(old&current)
                {
                    if (old_string.Equals(current_string, StringComparison.OrdinalIgnoreCase))
                    {
                        this.gplist.dic.Remove(item.m_strDisplayName);
                    }
                    else
                    {
                        arrOld.Remove(item);
                        arrNew.Remove(item);
                    }
                }
            }
            if (this.gplist != null)
            {
                this.gplist.Save();
            }
            Trace.TraceInformation(string.Concat(new string[] {
                Resources.GetResource("FolderA"), 
                strDirBase, 
                Resources.GetResource("FolderB"), 
                strDirCurrent
            }));

            this.RunCancellationOperations();
            this.AddNewElems(arrOld, arrNew, report);

            this.RunCancellationOperations();
            this.RemoveGPOElems(arrOld, arrNew, report);

            this.RunCancellationOperations();
            this.CompareGPOss(arrOld, arrNew, report);
            ChangesSummary ChangesSummary = report.GetChangesSummary();
           
            Trace.TraceInformation(Resources.GetResource("Add") + ChangesSummary.Added.ToString());
            Trace.TraceInformation(Resources.GetResource("Remove") + ChangesSummary.Removed.ToString());
            Trace.TraceInformation(Resources.GetResource("Modify") + ChangesSummary.Modified.ToString());
        }

        #region Compare methods

        /// <summary>
        /// Returns changes of GP policies
        /// </summary>
        /// <param name="strDirBase">Directory with old GPO</param>
        /// <param name="strDirCurrent">Directory with actual GPO</param>
        /// <returns>GPChanges report</returns>
        public GPChanges Compare(string strDirBase, string strDirCurrent)
        {
            Trace.TraceInformation(Resources.GetResource("StartGPOCompare"));

            var report = new GPChanges();
            // The omit list has to be loaded before the passes, because the setting filters
            // dereference it.
            this.InitWildcardFilter();
            this.CompareGPOs(strDirBase, strDirCurrent, report);

            Trace.TraceInformation(Resources.GetResource("FinishGPOCompare"));

            return report;
        }

        /// <summary>
        /// Throws ApplicationException with the localized message, so callers see cancellation as
        /// this exception and not as a return value.
        /// </summary>
        private void RunCancellationOperations()
        {
            if (this._cancellationToken != null &&
               this._cancellationToken.IsCancellationRequested)
            {
                throw new ApplicationException(this.operationWasCancelled);
            }
        }

        /// <summary>
        /// Interface form of GetGPOs. Every element added there is a BACKUPEDGPO, so OfType drops
        /// nothing.
        /// </summary>
        public IEnumerable<BACKUPEDGPO> Read(string snapshotPath)
        {
            return this.GetGPOs(snapshotPath).OfType<BACKUPEDGPO>();
        }

        /// <summary>
        /// Read from resources once, when the builder is created.
        /// </summary>
        private string operationWasCancelled = Resources.GetResource("OperationCancelledByUser");


        #endregion

    }
}
