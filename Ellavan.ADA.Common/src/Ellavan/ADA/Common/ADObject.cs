/*
 * Holds one directory object parsed from a delimited snapshot record and compares two such objects
 * to build change records. The constructor keeps the raw record, takes the GUID from its prefix
 * and loads static lists shared by all instances: per-type property sets and omitted type/property
 * pairs. FillFields must run before GetSD, GetSid, CompareTo or anything that reads m_arrProps,
 * because it builds that table and then clears the raw string. CompareTo treats this instance as
 * the old state and its argument as the new one. It marks matched properties on the new side with
 * bCounted, then reports the unmarked rest as values found only in the new object. One
 * ADChangeElem is emitted only when at least one detail survives the omit list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.Security.AccessControl;
using System.Security.Principal;

using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Common.Utils;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.Services;

using System.IO;
using System.Text;
using System.Linq;

namespace Ellavan.ADA.Common
{
    public partial class ADObject
    {
        /// <summary>
        /// Raw record as passed to the constructor; FillFields empties it after parsing, so a
        /// second FillFields call finds fewer than two fields and leaves m_arrProps empty.
        /// </summary>
        public string m_str;
        /// <summary>
        /// Property name to ADProp, rebuilt by FillFields; it is null before that call, so every
        /// reader depends on FillFields having run.
        /// </summary>
        public Hashtable m_arrProps;
        public bool m_bIsDeleted;
        /// <summary>
        /// Set once: SetGuid ignores later values once this is non-empty, so the constructor's
        /// prefix wins over the first field parsed by FillFields.
        /// </summary>
        public string m_guid;
        public string m_strObjectPath = string.Empty;
        public string m_strObjectType;
        /// <summary>
        /// Copied from the when-changed property in FillFields and used by GetWhenChanged when no
        /// snapshot timestamp is available.
        /// </summary>
        public string m_WhenChanged;
        /// <summary>
        /// Decides, for a pair of replication header versions, which attribute names CompareTo
        /// inspects at all.
        /// </summary>
        private ADAttributes m_Attributes = new ADAttributes();
        /// <summary>
        /// Static and shared by every instance; FillFields uses it to turn the unescaped DN value
        /// into the canonical name.
        /// </summary>
        private static readonly DnToCnNameTranslator m_translator = new DnToCnNameTranslator();
        /// <summary>
        /// Stays empty until FillFields meets the DN-valued property.
        /// </summary>
        private string m_CanonicalName = string.Empty;

        public string CanonicalName
        {
            get { return m_CanonicalName; }
        }

        private void SetCanonicalName(string canonicalName)
        {
            m_CanonicalName = canonicalName;
        }

        /// Attribute delimiter
        static char[] m_delimiter1 = { '#' };
        /// AttributeName/Value delimitter
        static char[] m_delimiter2 = { '~' };
        /// Reps delimiter
        static char[] m_delimiter3 = { ';' };
        /// <summary>
        /// Static guard for LoadLists: once true, later objects reuse the lists loaded for the
        /// first domain seen, whatever domain they pass.
        /// </summary>
        public static bool m_bInitOmitProps = false;
        /// <summary>
        /// Holds keys built as object type + resource separator + property name; CompareTo and
        /// AddOneProp drop any change whose key is listed here.
        /// </summary>
        private static EllavanLists.IOmitContainer m_omitPropOrders;

        /// Object timestamps
        public Snapshot.TimestampManager manager = null;

        public ADObject()
        {
        }

        /// <summary>
        /// With a manager set, GetWhenChanged prefers the manager's per-GUID timestamp over the
        /// parsed when-changed value.
        /// </summary>
        public ADObject(string str, string domainName, Snapshot.TimestampManager manager) : this(str, domainName)
        {
            this.manager = manager;
        }

        public ADObject(string str, string domainName)
        {
            m_str = str;
            // When the resource separator is absent, the whole record is taken as the GUID.
            int endGuidIndex = m_str.IndexOf(ResourceStrings.GetString(-1403022565));
            if (-1 == endGuidIndex)
                m_guid = m_str;
            else
            {
                endGuidIndex++;
                // Remove(index) keeps only the text before the first separator, and SetGuid then
                // cuts a 37-character prefix down to its last 36 characters.
                SetGuid(m_str.Remove(m_str.IndexOf(ResourceStrings.GetString(-1403022565))));
            }
            // LoadLists reloads nothing after the first successful call; it also resets
            // m_bIsDeleted.
            LoadLists(domainName);

            m_bIsDeleted = false;
        }

        /// <summary>
        /// Static Constructor
        /// </summary>
        static ADObject()
        {
        }

        /// <summary>
        /// Appends the resource terminator to label when it is missing, then returns the text from
        /// the end of the label up to the next '#', or to the end of contents. Example: if the
        /// label with its terminator is found at index 10 with length 5 and the next '#' is at 20,
        /// the result is Substring(15, 5). The result is null when the label is absent or sits only
        /// at index 0.
        /// </summary>
        public static string GetObjectAttribute(string contents, string label)
        {
            if (!label.EndsWith(ResourceStrings.GetString(-1403022573)))
                label = label + ResourceStrings.GetString(-1403022573);

            int labelIndex = contents.IndexOf(label);
            string res = null;

            if (labelIndex > 0)
            {
                try
                {
                    int valueEndIndex = contents.IndexOf(m_delimiter1.First(), labelIndex);

                    if (valueEndIndex >= 0)
                        res = contents.Substring(labelIndex + label.Length, valueEndIndex - labelIndex - label.Length);
                    else
                        res = contents.Substring(labelIndex + label.Length, contents.Length - labelIndex - label.Length);
                }
                catch (Exception ex)
                {
                    // The failure is only traced, and the method still returns null.
                    Trace.TraceWarning(ResourceStrings.GetString(-1403022549), contents,
                                       ex);
                }
            }

            return res;
        }

        /// <summary>
        /// Object type to a set of property names, read once from a properties file and used by
        /// ExcludeReadWriteProperties.
        /// </summary>
        private static Hashtable m_loadedProps = new Hashtable();
        public void LoadLists(string domainName)
        {
            if (!m_bInitOmitProps)
            {
                // domainName is passed where the loader expects its managedObject argument, which
                // selects the file path.
                m_loadedProps = LoadPropertiesAdv(ResourceStrings.GetString(-1402999563), domainName);

                m_omitPropOrders = new ListContainersLoader(domainName, null).OmitPropertyContainer();
                m_bInitOmitProps = true;
            }
            m_bIsDeleted = false;
        }

        /// <summary>
        /// Builds a table of object type to an inner set of property names from "type:property"
        /// lines; a blank line or a line starting with '#' is skipped. Example: the lines
        /// "user:mail" and "user:cn" give newProp["user"] = {mail, cn}. A duplicate line is stored
        /// once.
        /// </summary>
        public Hashtable LoadPropertiesAdv(string filename, string managedObject)
        {
            Hashtable newProp = new Hashtable();
            string parseValue;
            Hashtable ht;
            string valuelist;

            string filepath = Ellavan.ADA.Common.PropertyNamesProcessor.GetFilePathByExecModule(filename, managedObject);
            if (File.Exists(filepath))
            {
                StreamReader file = new
                         StreamReader(filepath, Encoding.Default);
                while ((valuelist = file.ReadLine()) != null)
                {
                    valuelist = valuelist.Trim();
                    if (!string.IsNullOrEmpty(valuelist) && valuelist.TrimStart().First() != '#')
                    {
                        try
                        {
                            // A line without ':' makes tmpStr[1] throw, and the catch below skips
                            // that line silently.
                            string[] tmpStr = valuelist.Split(':');
                            parseValue = tmpStr[0];
                            valuelist = tmpStr[1];
                            // When the type part contains the resource separator, it is split on
                            // '.' and its two pieces replace type and property, discarding the
                            // text after ':'.
                            if (parseValue.Contains(ResourceStrings.GetString(-1403015943)))
                            {
                                string[] parseValStr = parseValue.Split('.');
                                parseValue = parseValStr[0];
                                valuelist = parseValStr[1];
                            }
                            ht = null;
                            if (newProp.ContainsKey(parseValue))
                            {
                                // An existing inner table is reused, so several lines for one type
                                // merge into one set.
                                ht = (Hashtable)newProp[parseValue];
                            }
                            if (ht == null)
                            {
                                ht = new Hashtable();
                            }
                            if (!ht.ContainsKey(valuelist))
                            {
                                ht[valuelist] = string.Empty;
                            }
                            newProp[parseValue] = ht;
                        }
                        catch
                        {
                        }
                    }
                }

                file.Close();
            }

            return newProp;
        }

        public Hashtable LoadProperties(string filename, string managedObject)
        {
            return LoadPropertiesStaticMethod(filename, managedObject);
        }

        /// <summary>
        /// Reads a flat set: each trimmed line that is not blank and does not start with '#'
        /// becomes a key mapped to 1. A missing file gives an empty table.
        /// </summary>
        public static Hashtable LoadPropertiesStaticMethod(string filename, string managedObject)
        {
            var newProp = new Hashtable();

            string filepath = Ellavan.ADA.Common.PropertyNamesProcessor.GetFilePathByExecModule(filename, managedObject);
            if (File.Exists(filepath))
            {
                var file = new StreamReader(filepath, Encoding.Default);
                string value;
                while ((value = file.ReadLine()) != null)
                {
                    value = value.Trim();
                    if (!string.IsNullOrEmpty(value) && value.TrimStart().First() != '#')
                    {
                        newProp[value.Trim()] = 1;
                    }
                }
                file.Close();
            }

            return newProp;
        }

        /// <summary>
        /// Returns an empty string when the property is absent or its entry is not an ADProp.
        /// </summary>
        public string GetSD()
        {
            string val = string.Empty;
            if (m_arrProps.Contains(ResourceStrings.GetString(-1403012684)))
            {
                try
                {
                    val = ((ADProp)m_arrProps[ResourceStrings.GetString(-1403012684)]).m_value;
                }
                catch (Exception)
                {
                }
            }

            return val;
        }

        /// <summary>
        /// Tries the first SID-bearing property, then falls back to the second, and converts the
        /// hex value with SidHelper. It returns empty when neither exists.
        /// </summary>
        public string GetSid()
        {
            string val = string.Empty;
            if (m_arrProps.Contains(ResourceStrings.GetString(-1403024066)))
            {
                val = SidHelper.HexSidToString(((ADProp)m_arrProps[ResourceStrings.GetString(-1403024066)]).m_value);
            }
            else if (m_arrProps.Contains(ResourceStrings.GetString(-1402999649)))
            {
                val = SidHelper.HexSidToString(((ADProp)m_arrProps[ResourceStrings.GetString(-1402999649)]).m_value);
            }

            return val;
        }

        /// <summary>
        /// When a manager is set, m_guid must be text the Guid constructor accepts; a timestamp
        /// found for that GUID replaces the parsed m_WhenChanged.
        /// </summary>
        public string GetWhenChanged()
        {
            string val = string.Empty;
            if (manager != null)
            {
                Guid guid = new Guid(this.m_guid);
                DateTime dt;
                if (manager.Timestamps.TryGetValue(guid, out dt))
                    val = ADSnapshot.ConvertDateTimeToString(dt);
                else
                    val = this.m_WhenChanged;
            }
            else
                val = this.m_WhenChanged;
            return val;
        }

        private void SetGuid(string guid)
        {
            if (!string.IsNullOrEmpty(m_guid)) // guid is already initialized
            {
                return;
            }
            // Example: a 37-character value keeps its last 36 characters, dropping one leading
            // character; any other length is stored unchanged.
            m_guid = guid.Length == 37 ? guid.Substring(guid.Length - 36) : guid;
        }

        /// <summary>
        /// Convert string object from changes group to Hashtable of active directory properties
        /// </summary>
        public void FillFields()
        {
            // The record is '#'-separated: field 0 is the GUID, field 1 the escaped object path,
            // and each later field a "name~value" pair. Example: "G#P#a~1#b~2" gives GUID G, path
            // P and properties a=1 and b=2. A pair that does not split into exactly two parts on
            // '~' is skipped.
            m_arrProps = new Hashtable();
            string[] valuelist;
            ADProp adProp;

            // With fewer than two fields the method returns early, leaving m_arrProps empty and
            // m_str intact.
            string[] valuesarr = m_str.Split(m_delimiter1);
            //there's nothing useful in string, wrong data. Skip it
            if (valuesarr.Length < 2)
                return;

            SetGuid(valuesarr[0]);
            m_strObjectPath = CharacterEscaper.UnescapeString(valuesarr[1]);

            for (int i = 2; i < valuesarr.Length; i++)
            {
                string value = valuesarr[i];
                if (value.Length > 0)
                {
                    valuelist = value.Split(m_delimiter2);
                    if (2 == valuelist.Length)
                    {
                        adProp = null;

                        // The security-descriptor property is unescaped with its own rule before
                        // storage.
                        if (valuelist[0].EqualsOrdinalIgnoreCase(ResourceStrings.GetString(-1402999633)))
                        {
                            adProp = new ADProp(valuelist[0], CharacterEscaper.UnescapeSecurityDescriptor(valuelist[1]));
                        }
                        else if (valuelist[0].EqualsOrdinalIgnoreCase(ResourceStrings.GetString(-1403023491)))
                        {
                            // The DN-valued property is stored raw, while the canonical name comes
                            // from its unescaped form.
                            adProp = new ADProp(valuelist[0], valuelist[1]);
                            if (valuelist[1] != null)
                            {
                                string dn = CharacterEscaper.UnescapeString(valuelist[1]);
                                SetCanonicalName(m_translator.ConvertName(dn));
                            }
                            else
                                SetCanonicalName(m_translator.ConvertName(valuelist[1]));
                        }
                        else
                        {
                            adProp = new ADProp(valuelist[0], valuelist[1]);
                            // For the object-type property, the last ';'-separated entry is taken
                            // as the type. Example: "a;b;c" gives "c".
                            if (adProp.m_name.CompareTo(ResourceStrings.GetString(-1403024125)) == 0)
                            {
                                string[] valuelistSplitted = valuelist[1].Split(m_delimiter3);
                                m_strObjectType = valuelistSplitted[valuelistSplitted.Length - 1];
                            }
                        }

                        // A later pair with the same name overwrites an earlier one.
                        m_arrProps[adProp.m_name] = adProp;
                    }
                }
            }

            if (m_arrProps.Contains(ResourceStrings.GetString(-1403025312)))
            {
                m_WhenChanged = ((ADProp)m_arrProps[ResourceStrings.GetString(-1403025312)]).m_value;
            }

            // Adds a property under the path resource name that holds the unescaped object path,
            // which CorrectDNProp later swaps for the DN value.
            var domainProp = new ADProp(ResourceStrings.GetString(-1403023528), m_strObjectPath);
            m_arrProps[domainProp.m_name] = domainProp;

            m_str = string.Empty;
        }

        /// <summary>
        /// Properties that require distinguishedName value
        /// </summary>
        private string CorrectDNProp(ADProp adp)
        {
            // For the path property it returns the DN property's value when one exists; any other
            // property returns its own value.
            string res = adp.m_value;

            if (adp.m_name == ResourceStrings.GetString(-1403023528))
            {
                string dnPropName = ResourceStrings.GetString(-1403023491);
                if (m_arrProps.Contains(dnPropName))
                {
                    string dn = ((ADProp)m_arrProps[dnPropName]).m_value;
                    return dn;
                }
            }

            return res;
        }

        /// <summary>
        /// Both objects must have run FillFields, and both tables must hold the DN-valued property
        /// whenever a change is recorded, because it is read without a check. Matched properties of
        /// ad2 get bCounted set, so comparing the same ad2 again skips them in the second pass.
        /// </summary>
        public void CompareTo(ADObject ad2, ADChanges adchanges, ADChangeBuilder adcb)
        {
            ADProp adp1 = default(ADProp);
            string val1, val2;
            ADProp adp2;
            bool bMulti;
            // A single element gathers every detail for this object pair and takes the second
            // replication header.
            var adch = new ADChangeElem();
            adch.m_RepHeader = adcb.m_RepHeader2;

            foreach (DictionaryEntry elem in m_arrProps)
            {
                adp1 = (ADProp)elem.Value;
                // Properties that m_Attributes rules out for this version pair are skipped on both
                // sides.
                if (!m_Attributes.IsNeedCompare(adcb.m_RepHeader1.iVersion, adcb.m_RepHeader2.iVersion, adp1.m_name))
                    continue;

                if (ad2.m_arrProps.Contains(adp1.m_name))
                {
                    adp2 = (ADProp)ad2.m_arrProps[adp1.m_name];

                    val1 = val2 = string.Empty;
                    bMulti = false;
                    if (adp1.m_name.Equals(ResourceStrings.GetString(-1403012684)))
                    {
                        //Bug 36606 - Have to sort DACL order if it contains inherited ACEs and compare it.
                        string sddlForm = GetSortedSDDL(adp1.m_value);
                        // val1 and val2 hold whole descriptors after inherited ACEs are removed,
                        // not a list of differing values.
                        val1 = sddlForm;
                        val2 = GetSortedSDDL(adp2.m_value);
                        if (String.Compare(val1, val2) != 0)
                        {
                            AddOneProp(ad2, adch, adp1, val1, val2, false);
                        }

                    }
                    else
                    {
                        // For other properties, val1 receives the values missing from ad2 and val2
                        // the values only ad2 has; bMulti is set when either side holds more than
                        // one value.
                        if (!adp1.IsValueEqualTo(adp2, ref val1, ref val2, ref bMulti))
                        {
                            AddOneProp(ad2, adch, adp1, val1, val2, bMulti);
                        }
                    }
                    // Marks the new-side property so the second loop does not report it as added.
                    adp2.bCounted = true; // flag not to check it once more
                }
                else // property value was deleted
                {
                    // The property exists only in the old object: the detail keeps the old value
                    // and an empty new value with bNewEmpty set.
                    adch.ctChangeType = ChangeType.Deleted;
                    adch.strObjectPath = m_strObjectPath;
                    adch.strObjectPath_New = ad2.m_strObjectPath;
                    adch.strObjectType = m_strObjectType;
                    adch.DistinguishedName = ((ADProp)ad2.m_arrProps[ResourceStrings.GetString(-1403023491)]).m_value;
                    adch.PreviousDistinguishedName = ((ADProp)m_arrProps[ResourceStrings.GetString(-1403023491)]).m_value;

                    // Omit keys join object type, the resource separator and property name; a
                    // listed pair records no detail.
                    if (!m_omitPropOrders.Contains(adch.strObjectType + ResourceStrings.GetString(-1403015943) + adp1.m_name))
                    {
                        ApplyGetters(adch, ad2);
                        adch.ObjectSid = ad2.GetSid();
                        adch.strObjectGuid = ad2.m_guid;

                        var changeDetail = new ADChangeDetails();
                        changeDetail.strPropName = adp1.m_name;
                        changeDetail.strPropName_Full = changeDetail.strPropName;
                        // For the path property the full old value becomes the DN value, while
                        // strOldVal keeps the raw path.
                        changeDetail.strOldVal_Full = CorrectDNProp(adp1);
                        changeDetail.strOldVal = adp1.m_value;
                        changeDetail.strOldValOrigin = adp1.m_value;
                        changeDetail.strNewVal = string.Empty;
                        changeDetail.strNewValOrigin = string.Empty;
                        changeDetail.bNewEmpty = true;
                        ApplyGetters(changeDetail, ad2);
                        adch.arrDetails.Add(changeDetail);
                    }
                }
            }

            // Rule out read-write properties because they may be not loaded yet at current snapshot moment
            ExcludeReadWriteProperties(m_loadedProps, adch);

            // Second pass: new-side properties that passed the version filter and were never
            // matched are reported with an empty old value and bOldEmpty set.
            foreach (DictionaryEntry elem in ad2.m_arrProps)
            {
                ADProp adp = (ADProp)elem.Value;
                if (!m_Attributes.IsNeedCompare(adcb.m_RepHeader1.iVersion, adcb.m_RepHeader2.iVersion, adp.m_name) ||
                    adp.bCounted)
                    continue;

                adch.ctChangeType = ChangeType.Deleted;
                adch.strObjectPath = m_strObjectPath;
                adch.strObjectPath_New = ad2.m_strObjectPath;
                adch.strObjectType = m_strObjectType;
                adch.DistinguishedName = ((ADProp)ad2.m_arrProps[ResourceStrings.GetString(-1403023491)]).m_value;
                adch.PreviousDistinguishedName = ((ADProp)m_arrProps[ResourceStrings.GetString(-1403023491)]).m_value;

                if (!m_omitPropOrders.Contains(adch.strObjectType + ResourceStrings.GetString(-1403015943) + adp.m_name))
                {
                    ApplyGetters(adch, ad2);
                    adch.ObjectSid = ad2.GetSid();
                    adch.strObjectGuid = ad2.m_guid;

                    var changeDetail = new ADChangeDetails();
                    changeDetail.strPropName = adp.m_name;
                    changeDetail.strPropName_Full = changeDetail.strPropName;
                    changeDetail.strOldVal_Full = string.Empty;
                    changeDetail.strOldVal = string.Empty;
                    changeDetail.strOldValOrigin = string.Empty;
                    changeDetail.bOldEmpty = true;
                    changeDetail.strNewVal = adp.m_value;
                    changeDetail.strNewValOrigin = adp.m_value;
                    ApplyGetters(changeDetail, ad2);
                    adch.arrDetails.Add(changeDetail);
                }
            }

            // The element is added only when it holds details; the change list must be an
            // ArrayList for the cast.
            if (adch.arrDetails.Count > 0)
            {
                adcb.AddObjProps(adch, ad2);
                adch.AddProperties(ad2.m_arrProps);
                ((ArrayList)adchanges.changes).Add(adch);
            }
        }
        #region Apply Getters

        /// <summary>
        /// Both overloads take WhenChanged from the new object, so recorded times follow the newer
        /// snapshot.
        /// </summary>
        private void ApplyGetters(ADChangeElem target, ADObject newObj)
        {
            target.WhenChanged = newObj.GetWhenChanged();
        }

        private void ApplyGetters(ADChangeDetails target, ADObject newObj)
        {
            target.WhenChanged = newObj.GetWhenChanged();
        }

        #endregion
        /// <summary>
        /// Records one changed property, using the same header fields and omit check as the
        /// deletion path and carrying the bMulti flag.
        /// </summary>
        private void AddOneProp(ADObject ad2, ADChangeElem adch, ADProp adp1, string val1, string val2, bool bMulti)
        {
            adch.ctChangeType = ChangeType.Deleted;
            adch.strObjectPath = m_strObjectPath;
            adch.strObjectPath_New = ad2.m_strObjectPath;
            adch.strObjectType = m_strObjectType;
            adch.DistinguishedName = ((ADProp)ad2.m_arrProps[ResourceStrings.GetString(-1403023491)]).m_value;
            adch.PreviousDistinguishedName = ((ADProp)m_arrProps[ResourceStrings.GetString(-1403023491)]).m_value;

            if (!m_omitPropOrders.Contains(adch.strObjectType + ResourceStrings.GetString(-1403015943) + adp1.m_name))
            {
                ApplyGetters(adch, ad2);
                adch.ObjectSid = ad2.GetSid();
                adch.strObjectGuid = ad2.m_guid;

                var changeDetail = new ADChangeDetails();
                changeDetail.strPropName = adp1.m_name;
                changeDetail.strPropName_Full = changeDetail.strPropName;
                changeDetail.strOldVal_Full = CorrectDNProp(adp1);
                changeDetail.strOldVal = val1;
                changeDetail.strOldValOrigin = val1;
                changeDetail.strNewVal = val2;
                changeDetail.strNewValOrigin = val2;
                changeDetail.bMulti = bMulti;
                ApplyGetters(changeDetail, ad2);
                adch.arrDetails.Add(changeDetail);
            }
        }
        /// <summary>
        /// Removes inherited known ACEs from the DACL, walking from the end so each removal leaves
        /// unvisited indexes unchanged. It returns SDDL for access, audit, owner and group, so
        /// inherited ACEs play no part in the comparison.
        /// </summary>
        private static string GetSortedSDDL(string p)
        {
            KnownAce kaceObj = null;
            var rsdp = new RawSecurityDescriptor(p);

            for (int i = rsdp.DiscretionaryAcl.Count - 1; i >= 0; i--)
            {
                kaceObj = rsdp.DiscretionaryAcl[i] as KnownAce;
                if (kaceObj == null)
                    continue;

                if (kaceObj.IsInherited)
                    rsdp.DiscretionaryAcl.RemoveAce(i);
            }

            return rsdp.GetSddlForm(AccessControlSections.Access | AccessControlSections.Audit |
                                               AccessControlSections.Owner | AccessControlSections.Group);
        }

        /// <summary>
        /// Removes from htRWObjProps every name listed for the element's object type in
        /// loadedProps, or under the fallback resource key when that type has no entry. Example:
        /// loadedProps["user"] = {mail} with htRWObjProps {mail, cn} leaves {cn}. Names are
        /// gathered first and removed afterwards, because a Hashtable cannot change while it is
        /// enumerated; any error leaves the table as it is.
        /// </summary>
        private void ExcludeReadWriteProperties(Hashtable loadedProps, ADChangeElem adchange)
        {
            try
            {
                if (adchange.htRWObjProps != null && adchange.htRWObjProps.Count > 0)
                {
                    var rem = new List<string>();
                    foreach (DictionaryEntry item in adchange.htRWObjProps)
                    {
                        var objType = adchange.strObjectType;
                        var objVal = item.Key.ToString();
                        if (loadedProps.ContainsKey(objType) || loadedProps.ContainsKey(ResourceStrings.GetString(-1403020020)))
                        {
                            Hashtable typedProps = (Hashtable)loadedProps[objType];
                            if (typedProps == null && loadedProps.ContainsKey(ResourceStrings.GetString(-1403020020)))
                                typedProps = (Hashtable)loadedProps[ResourceStrings.GetString(-1403020020)];
                            if (typedProps != null && typedProps.ContainsKey(objVal))
                                rem.Add(objVal);
                        }
                    }
                    foreach (var item in rem)
                        adchange.htRWObjProps.Remove(item);
                }
            }
            catch
            {
            }
        }
    }

    #region ADProp
    [Serializable]
    public partial class ADProp
    {
        /// <summary>
        /// Splits value on the resource separator characters into m_vals, with empty pieces dropped
        /// and duplicates collapsed, each flagged 0; value must be non-null.
        /// </summary>
        public ADProp(string name, string value)
        {
            bCounted = false;
            m_name = name;
            m_value = value;
            m_vals = new Hashtable();
            string[] valuelist = value.Split(ResourceStrings.GetString(-1403015303).ToCharArray());
            foreach (string attr in valuelist)
            {
                if (attr.Length > 0)
                {
                    m_vals[attr] = 0;
                }
            }
        }

        /// <summary>
        /// Compares the two value sets and flags the matching entries in adp.m_vals with 1; this
        /// changes adp, so a later comparison against the same adp sees those flags. Entries of adp
        /// whose flag text equals the resource marker are reported in val2. Both accumulators need
        /// non-null starting values, and the order of values follows Hashtable enumeration.
        /// </summary>
        public bool IsValueEqualTo(ADProp adp, ref string val1, ref string val2, ref bool bMulti)
        {
            string attr;
            bMulti = (this.m_vals.Count > 1 || adp.m_vals.Count > 1);
            bool bEqual = true;
            foreach (DictionaryEntry pair in this.m_vals)
            {
                attr = pair.Key.ToString();
                if (!adp.m_vals.Contains(attr))
                {
                    val1 = val1 + attr + ResourceStrings.GetString(-1403015303);
                    bEqual = false;
                    continue;
                }
                adp.m_vals[attr] = 1;
            }

            foreach (DictionaryEntry pair in adp.m_vals)
            {
                if (pair.Value.ToString() == ResourceStrings.GetString(-1403012102))
                {
                    val2 = val2 + pair.Key.ToString() + ResourceStrings.GetString(-1403015303);
                    bEqual = false;
                }
            }
            // Removes the last character added after the final value.
            if (val1.Length > 0)
                val1 = val1.Remove(val1.Length - 1);
            if (val2.Length > 0)
                val2 = val2.Remove(val2.Length - 1);
            return bEqual;
        }

        public bool IsSingleValued
        {
            get
            {
                // True for zero or one distinct non-empty piece.
                return m_vals.Count <= 1;
            }
        }

        public string m_name;
        public string m_value;
        private Hashtable m_vals;
        /// <summary>
        /// Set by CompareTo on the new object's properties once they are matched.
        /// </summary>
        public bool bCounted;
    }

    #endregion
}
