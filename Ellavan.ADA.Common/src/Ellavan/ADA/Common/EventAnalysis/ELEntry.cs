/*
 * Turns one collected event-log record, held as a single delimited string of key/value pairs, into
 * structured fields: event id, time, acting user and domain, target account, object GUID or SID,
 * logon id, change type and touched properties. It then matches the result against Active
 * Directory change elements. The parsing constructor searches the string for marker substrings in
 * a fixed order and runs at most one parser. Each parser walks the pairs from left to right and
 * writes the shared m_ fields, so a later pair can overwrite what an earlier one set, and some
 * fields depend on pairs that came before them. CompareToObj, CompareProps and
 * TryConcateWithTombstoneEntry read those fields afterwards. PropNameCache supplies the
 * GUID-to-name lookups used both while parsing and while comparing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Security.AccessControl;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Utils;

namespace Ellavan.ADA.Common.EventAnalysis
{
    /// <summary>
    /// Each instance describes one event. The public m_ fields are filled by the chosen parser
    /// during construction and read afterwards by callers and by the comparison methods. EventData
    /// holds extra values keyed by EventDataKeys.
    /// </summary>
    public class ELEntry
    {
        /// <summary>
        /// GUID-to-name lookup supplied by the parsing constructor. It stays null on entries built
        /// from a SID alone. getData, get565Data, get566Data, getData1, getData2 and the type
        /// branch of CompareToObj call it without a null check.
        /// </summary>
        private PropNameCache PropDecryptor = null;

        /// <summary>
        /// Конструктор объекта-события EventLog.
        /// </summary>
        /// <param name="objectSid"></param>
        public ELEntry(string objectSid)
        {
            // Only the SID is stored here. m_props stays null, m_eventid is 0, m_ct keeps its enum
            // default and PropDecryptor is null. CompareProps would therefore throw on such an
            // instance, and CompareToObj goes straight to its GUID branch, comparing against
            // Guid.Empty.
            SetObjectSid(objectSid);
        }

        /// <summary>
        /// Конструктор объекта-события EventLog. 
        /// Необходимо по строке события сформировать структурированные данные
        /// </summary>
        /// <param name="str"></param>
        public ELEntry(string str, ConfigurationInformation _ci, PropNameCache cache)
        {
            // The cache and configuration are stored before dispatch because the parsers call
            // PropDecryptor, and the 565/566 choice below reads the caller's configuration.
            // Several parsers later replace configurationInformation with a new object rather than
            // changing the one passed in.
            PropDecryptor = cache;
            configurationInformation = _ci;

            // m_str is the only input the parsers read; each of them splits this same string again
            // from the start.
            m_str = str;

            // Parsers only append to m_props, so the list must exist before any of them runs.
            m_props = new List<string>();
            m_ct = ChangeType.None;
            // -1 marks that no event id was read. It survives when no branch matches or when the
            // chosen parser meets no event-id pair.
            m_eventid = -1;

            // Branches are tested top to bottom with ordinal Contains, and only the first match
            // runs. A string carrying markers of two branches is parsed by the earlier one, so
            // reordering branches changes which parser handles such strings. A null str throws
            // NullReferenceException here.
            if (str.Contains(ResourceStrings.GetString(-1403078230)))
            {
                // The context record carries only a version number. getContextData replaces
                // configurationInformation and sets no other field, so m_eventid stays -1 and m_ct
                // stays None.
                getContextData();
            }
            else if (str.Contains(ResourceStrings.GetString(-1403078328)))
            {
                // The inner marker is matched case-insensitively by lower-casing both sides. When
                // it is absent, the generic getData parser handles the record.
                if (str.ToLower().Contains(ResourceStrings.GetString(-1403078309).ToLower()))
                {
                    // The caller's configuration decides between the two layouts. Version 2000
                    // selects get565Data; any other version, including a null configuration,
                    // selects get566Data.
                    if (configurationInformation != null && configurationInformation.OsVersion == 2000)
                        get565Data();
                    else
                        get566Data();
                }
                else
                    getData();
            }
            else if (str.Contains(ResourceStrings.GetString(-1403078303)))
            {
                getData1();
            }
            else if (str.Contains(ResourceStrings.GetString(-1403078288)))
            {
                getData2();
            }
            else if (str.Contains(ResourceStrings.GetString(-1403078400)) ||
                     str.Contains(ResourceStrings.GetString(-1403078381)))
            {
                getData3();
            }
            else if (str.Contains(ResourceStrings.GetString(-1403078366)) ||
                     str.Contains(ResourceStrings.GetString(-1403078350)))
            {
                getData4();
            }
            else if (str.Contains(ResourceStrings.GetString(-1403077950)))
            {
                getData5();
            }
            else if (str.Contains(ResourceStrings.GetString(-1403077931)))
            {
                getData6();
            }
            else if (str.Contains(ResourceStrings.GetString(-1403077915)))
            {
                get4662Data();
            }
            else if (str.Contains(ResourceStrings.GetString(-1403077899)) ||
                     str.Contains(ResourceStrings.GetString(-1403078012)) ||
                     str.Contains(ResourceStrings.GetString(-1403077993)) ||
                     str.Contains(ResourceStrings.GetString(-1403077978)) ||
                     str.Contains(ResourceStrings.GetString(-1403077959)) ||
                     str.Contains(ResourceStrings.GetString(-1403078072)) ||
                     str.Contains(ResourceStrings.GetString(-1403078053)) ||
                     str.Contains(ResourceStrings.GetString(-1403078038)) ||
                     str.Contains(ResourceStrings.GetString(-1403078019)) ||
                     str.Contains(ResourceStrings.GetString(-1403078132)) ||
                     str.Contains(ResourceStrings.GetString(-1403078113)) ||
                     str.Contains(ResourceStrings.GetString(-1403078098)))
            {
                // Any one of these twelve markers routes the record to getData7, which sets the
                // change type to Delete before reading any pair.
                getData7();
            }
            else if (str.Contains(ResourceStrings.GetString(-1403078111)) ||
                     str.Contains(ResourceStrings.GetString(-1403078095)) ||
                     str.Contains(ResourceStrings.GetString(-1403077695)) ||
                     str.Contains(ResourceStrings.GetString(-1403077679)) ||
                     str.Contains(ResourceStrings.GetString(-1403077663)) ||
                     str.Contains(ResourceStrings.GetString(-1403077647)) ||
                     str.Contains(ResourceStrings.GetString(-1403077759)) ||
                     str.Contains(ResourceStrings.GetString(-1403077743)) ||
                     str.Contains(ResourceStrings.GetString(-1403077727)) ||
                     str.Contains(ResourceStrings.GetString(-1403077711)) ||
                     str.Contains(ResourceStrings.GetString(-1403077823)) ||
                     str.Contains(ResourceStrings.GetString(-1403077807)))
            {
                // Any one of these twelve markers routes the record to getData8, a deletion parser
                // with a different key layout from getData7.
                getData8();
            }
            else if (str.Contains(ResourceStrings.GetString(-1403077791)) ||
                     str.Contains(ResourceStrings.GetString(-1403077773)) ||
                     str.Contains(ResourceStrings.GetString(-1403077883)) ||
                     str.Contains(ResourceStrings.GetString(-1403077865)) ||
                     str.Contains(ResourceStrings.GetString(-1403077847)) ||
                     str.Contains(ResourceStrings.GetString(-1403077829)))
            {
                getData9();
            }
            else if (str.Contains(ResourceStrings.GetString(-1403079475)) ||
                     str.Contains(ResourceStrings.GetString(-1403079457)) ||
                     str.Contains(ResourceStrings.GetString(-1403079471)) ||
                     str.Contains(ResourceStrings.GetString(-1403079453)) ||
                     str.Contains(ResourceStrings.GetString(-1403079435)) ||
                     str.Contains(ResourceStrings.GetString(-1403079545)) ||
                     str.Contains(ResourceStrings.GetString(-1403079527)) ||
                     str.Contains(ResourceStrings.GetString(-1403079509)) ||
                     str.Contains(ResourceStrings.GetString(-1403079491)) ||
                     str.Contains(ResourceStrings.GetString(-1403079601)))
            {
                getData10();
            }
            else if (str.Contains(ResourceStrings.GetString(-1403079615)) ||
                     str.Contains(ResourceStrings.GetString(-1403079597)))
            {
                // getData9 and getData11 are each reached from several separate branches. A marker
                // listed here is still tested only after every earlier branch has failed.
                getData9();
            }
            else if (str.Contains(ResourceStrings.GetString(-1403079579)) ||
                     str.Contains(ResourceStrings.GetString(-1403079564)) ||
                     str.Contains(ResourceStrings.GetString(-1403079673)) ||
                     str.Contains(ResourceStrings.GetString(-1403079658)) ||
                     str.Contains(ResourceStrings.GetString(-1403079639)) ||
                     str.Contains(ResourceStrings.GetString(-1403079624)))
            {
                getData11();
            }
            else if (str.Contains(ResourceStrings.GetString(-1403079221)) ||
                     str.Contains(ResourceStrings.GetString(-1403079206)) ||
                     str.Contains(ResourceStrings.GetString(-1403079187)) ||
                     str.Contains(ResourceStrings.GetString(-1403079172)) ||
                     str.Contains(ResourceStrings.GetString(-1403079281)) ||
                     str.Contains(ResourceStrings.GetString(-1403079266)) ||
                     str.Contains(ResourceStrings.GetString(-1403079279)) ||
                     str.Contains(ResourceStrings.GetString(-1403079264)) ||
                     str.Contains(ResourceStrings.GetString(-1403079245)) ||
                     str.Contains(ResourceStrings.GetString(-1403079358)))
            {
                getData12();
            }
            else if (str.Contains(ResourceStrings.GetString(-1403079339)) ||
                     str.Contains(ResourceStrings.GetString(-1403079324)))
            {
                getData11();
            }
            else if (str.Contains(ResourceStrings.GetString(-1403079305)))
            {
                getData9();
            }
            else if (str.Contains(ResourceStrings.GetString(-1403079415)))
            {
                getData11();
            }
            else if (str.Contains(ResourceStrings.GetString(-1403079400)))
            {
                getData9();
            }
            else if (str.Contains(ResourceStrings.GetString(-1403079382)))
            {
                getData11();
            }
            else if (str.Contains(ResourceStrings.GetString(-1403079363)))
            {
                getData13();
            }
            else if (str.Contains(ResourceStrings.GetString(-1403078961)))
            {
                getData14();
            }
            else if (str.Contains(ResourceStrings.GetString(-1403078946)))
            {
                getData15();
            }
            else if (str.Contains(ResourceStrings.GetString(-1403078960)))
            {
                // getData16 is the last candidate. When this test also fails, no parser runs and
                // the entry keeps only the defaults set above and the stored string: null user,
                // domain and time, and ObjectGuid equal to Guid.Empty.
                getData16();
            }
        }

        /// <summary>
        /// Сделать SID объекта из строки в формате SDDL
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        private static string toSid(string a)
        {
            string ret = a;
            // A value without a comma comes back unchanged. A value such as (1,2A) splits into
            // "(1" and "2A)", and the parentheses are trimmed before each half is read as
            // hexadecimal.
            string[] sDD = a.Split(',');
            if (sDD.Length > 1)
            {
                // Both halves are parsed as base-16 Int64. A non-hex half throws FormatException,
                // which no caller in this class catches, so the constructor fails.
                long hi = Convert.ToInt64(sDD[0].TrimStart('('), 16);
                long low = Convert.ToInt64(sDD[1].TrimEnd(')'), 16);
                // The first half becomes the upper 32 bits and the second is ORed into the lower
                // bits. For (1,2A) this gives (1 << 32) | 0x2A = 4294967338, which is then
                // formatted and prefixed using two resource strings.
                ret = ResourceStrings.GetString(-1403078941) + ((hi << 32) | low).ToString(ResourceStrings.GetString(-1403078920));
            }
            return ret;
        }

        /// <summary>
        /// Returns true as soon as one recorded property equals str, either exactly or after
        /// lower-casing both, or when a property and str form one of the alias pairs below. An
        /// empty m_props yields false. str must not be null, because it is lower-cased while the
        /// loop runs.
        /// </summary>
        public bool CompareProps(string str, bool trace)
        {
            bool bret = false;
            foreach (string prop in m_props)
            {
                if (string.Compare(str, prop) == 0 || (string.Compare(str.ToLower(), prop.ToLower()) == 0))
                {
                    bret = true;
                    // Tracing happens only for the direct name match; the alias match below
                    // returns without writing a trace line.
                    if (trace)
                        Trace.TraceInformation(ResourceStrings.GetString(-1403078927), prop);
                    break;
                }
                // если это Last Logon Timestamp 
                if (0 == string.Compare(prop, ResourceStrings.GetString(-1403015177))
                    && 0 == string.Compare(str, ResourceStrings.GetString(-1403023528))
                    || 0 == string.Compare(prop.ToLower(), ResourceStrings.GetString(-1403015177))
                    && 0 == string.Compare(str.ToLower(), ResourceStrings.GetString(-1403021141)))
                {
                    bret = true;
                    break;
                }

            }
            return bret;
        }
        /// <summary>
        /// Convenience overload that never traces.
        /// </summary>
        public bool CompareProps(string str)
        {
            return CompareProps(str, false);
        }

        /// <summary>
        /// Merges a Delete with the undelete event that follows it. This happens when the other
        /// entry is flagged as reanimating a tombstone, carries an identical m_time string, and
        /// this entry is a Delete. This entry then becomes a Create and true is returned; nothing
        /// else changes on either entry. m_time is compared as raw text, not as the parsed
        /// DateTime.
        /// </summary>
        public bool TryConcateWithTombstoneEntry (ELEntry tambstoneEntry)
        {
            // check that this event is really tombstone event (for same object and in the same second)
            if (tambstoneEntry.m_is_reanimate_tombstone && this.m_time == tambstoneEntry.m_time && this.m_ct == ChangeType.Delete)
            {
                this.m_ct = ChangeType.Create;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Generic parser. It splits m_str into pairs, using each character of one resource string
        /// as a separator, then splits each pair into key and value with another character set. Any
        /// pair that does not split into exactly two parts is skipped, including one whose value
        /// contains a separator character. Each key test below is independent of the others.
        /// </summary>
        private void getData()
        {
            // Split treats the resource string's characters individually rather than as one
            // separator, so any of them ends a pair.
            string[] pairs = m_str.Split(ResourceStrings.GetString(-1403022565).ToCharArray());
            foreach (string pair in pairs)
            {
                // Empty pieces produced by adjacent separators are ignored.
                if (pair.Length > 0)
                {
                    string[] keyValue = pair.Split(ResourceStrings.GetString(-1403022573).ToCharArray());
                    if (keyValue.Length == 2)
                    {
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079018)) == 0)
                        {
                            // Convert.ToInt32 throws on a non-numeric value, and the exception
                            // leaves the constructor. Reading the event id also swaps in a
                            // configuration with version 0, which keeps CompareToObj out of its
                            // type-based branch for entries from this parser.
                            m_eventid = Convert.ToInt32(keyValue[1]);
                            configurationInformation = new ConfigurationInformation(0);
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078993)) == 0)
                            Int32.TryParse(keyValue[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079003)) == 0)
                        {
                            // Both forms are kept: the raw text for the exact match in
                            // TryConcateWithTombstoneEntry, and the parsed DateTime for callers.
                            m_time = keyValue[1];
                            m_dt = ADSnapshot.ParseDateTime(m_time);
                        }
                        // The GUID is the text from index 2 up to the first occurrence of a
                        // marker, and the guard requires that marker at index 2 or later. With the
                        // marker at index 38, the 36 characters from index 2 to 37 are read, the
                        // length of a hyphenated GUID. Empty or malformed text makes new Guid
                        // throw.
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079100)) == 0 &&
                            keyValue[1].IndexOf(ResourceStrings.GetString(-1403013993)) - 2 >= 0)
                            ObjectGuid = new Guid(keyValue[1].Substring(2, keyValue[1].IndexOf(ResourceStrings.GetString(-1403013993)) - 2));
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078991)) == 0)
                        {
                            // Same index-2-to-marker slice as the GUID above. Without the marker,
                            // whatever m_object_type already held (null at first) is passed on
                            // unchanged.
                            if (keyValue[1].IndexOf(ResourceStrings.GetString(-1403013993)) - 2 >= 0)
                                m_object_type = keyValue[1].Substring(2, keyValue[1].IndexOf(ResourceStrings.GetString(-1403013993)) - 2);
                            // The slice is replaced at once by its name from PropDecryptor, so
                            // m_object_type holds a name, not GUID text, after this parser.
                            m_object_type = PropDecryptor.GetNameByGUID(m_object_type);
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079163)) == 0)
                            m_user = keyValue[1];
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079134)) == 0)
                        {
                            m_domain = keyValue[1];
                            // The UPN rewrite only takes effect if the logon-user pair has already
                            // been seen, because get4662LogonUser runs at the end of each pair's
                            // processing.
                            Convert_DomainName_to_UPN();
                        }
                        // The operation value is matched by prefix against several markers. The
                        // tests are independent, so when more than one prefix matches, the last
                        // matching test decides m_ct. Two of the Delete prefixes also record a
                        // fixed property name in m_props.
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079111)) == 0)
                        {
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078708)))
                                m_ct = ChangeType.Create;
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078719)))
                                m_ct = ChangeType.Delete;
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078702)))
                            {
                                m_props.Add(ResourceStrings.GetString(-1403012684));
                                m_ct = ChangeType.Delete;
                            }
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078681)))
                            {
                                m_props.Add(ResourceStrings.GetString(-1403012684));
                                m_ct = ChangeType.Delete;
                            }
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078664)))
                                m_ct = ChangeType.Modify;
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403080519)))
                                m_ct = ChangeType.Modify;
                        }
                        // parsing value of deleted attribute
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078746)) == 0 && m_ct == ChangeType.Delete)
                        {
                            // Deleted-attribute names are collected only when m_ct is already
                            // Delete, so the operation pair must come earlier in the string. The
                            // value is split on another separator set, and the first two pieces
                            // are skipped.
                            var values = keyValue[1].Split(ResourceStrings.GetString(-1403001605).ToCharArray());
                            if (values.Length >= 3)
                            {
                                for (var i = 2; i < values.Length; i++)
                                {
                                    if (values[i].IndexOf(ResourceStrings.GetString(-1403013993)) >= 0)
                                    {
                                        // From the third piece on, the text before the marker is
                                        // looked up as a GUID, and its name is added if the cache
                                        // returns a non-empty one. Pieces without the marker add
                                        // nothing.
                                        var guid = values[i].Substring(0, values[i].IndexOf(ResourceStrings.GetString(-1403013993)));
                                        var prop = PropDecryptor.GetNameByGUID(guid);
                                        if (!string.IsNullOrEmpty(prop))
                                        {
                                            m_props.Add(prop);
                                        }
                                    }
                                }
                            }
                        }

                        // get caller`s login form scope
                        get4662LogonUser(keyValue);
                    }
                }
            }
        }

        /// <summary>
        /// Parser for the layout chosen when the caller's configuration reports version 2000. It
        /// mirrors getData, but fixes the event id at 565 instead of reading it, keeps the
        /// target-domain value, and takes the object type from between the first separator
        /// character and the marker. It does not collect deleted-attribute names.
        /// </summary>
        private void get565Data()
        {
            string[] pairs = m_str.Split(ResourceStrings.GetString(-1403022565).ToCharArray());
            foreach (string pair in pairs)
            {
                if (pair.Length > 0)
                {
                    string[] keyValue = pair.Split(ResourceStrings.GetString(-1403022573).ToCharArray());
                    if (keyValue.Length == 2)
                    {
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079018)) == 0)
                        {
                            // The value of the event-id pair is not read; only the presence of the
                            // key matters.
                            m_eventid = 565;
                            // A fresh configuration object is created, so the caller's instance is
                            // left untouched. Version 2000 together with event id 565 is the
                            // pairing that CompareToObj uses for its type comparison.
                            configurationInformation = new ConfigurationInformation(2000);
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078993)) == 0)
                            Int32.TryParse(keyValue[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079003)) == 0)
                        {
                            m_time = keyValue[1];
                            m_dt = ADSnapshot.ParseDateTime(m_time);
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079100)) == 0)
                        {
                            m_domain_target = keyValue[1];
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078746)) == 0)
                        {
                            // len is one past the first separator character, or 0 when that
                            // character is absent because IndexOf returns -1. len1 is the marker
                            // position, and the slice between them is the type GUID text. For
                            // example, a separator at index 1 and a marker at 38 give Substring(2,
                            // 36).
                            var len = keyValue[1].IndexOf(ResourceStrings.GetString(-1403001605)) + 1;
                            var len1 = keyValue[1].IndexOf(ResourceStrings.GetString(-1403013993));
                            if ((len1 - 2) >= 0)
                                m_object_type = keyValue[1].Substring(len, len1 - len);
                            // Converted to a name straight away, as in getData.
                            m_object_type = PropDecryptor.GetNameByGUID(m_object_type);
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079163)) == 0)
                            m_user = keyValue[1];
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079134)) == 0)
                        {
                            m_domain = keyValue[1];
                            Convert_DomainName_to_UPN();
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079111)) == 0)
                        {
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078708)))
                                m_ct = ChangeType.Create;
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078719)))
                                m_ct = ChangeType.Delete;
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078702)))
                            {
                                m_props.Add(ResourceStrings.GetString(-1403012684));
                                m_ct = ChangeType.Delete;
                            }
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078681)))
                            {
                                m_props.Add(ResourceStrings.GetString(-1403012684));
                                m_ct = ChangeType.Delete;
                            }
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078664)))
                                m_ct = ChangeType.Modify;
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403080519)))
                                m_ct = ChangeType.Modify;
                        }

                        // Runs after the field tests, so a logon user read from this pair is only
                        // available to the UPN rewrite on later pairs.
                        get4662LogonUser(keyValue);
                    }
                }
            }
        }

        /// <summary>
        /// Layout used when the caller's configuration is not version 2000. The event id is fixed
        /// at 566 with a version-2003 configuration, the pairing CompareToObj accepts for type
        /// comparison. Its keys for object type, user, domain and operation differ from get565Data,
        /// and it also collects deleted-attribute names the way getData does.
        /// </summary>
        private void get566Data()
        {
            string[] pairs = m_str.Split(ResourceStrings.GetString(-1403022565).ToCharArray());
            foreach (string pair in pairs)
            {
                if (pair.Length > 0)
                {
                    string[] keyValue = pair.Split(ResourceStrings.GetString(-1403022573).ToCharArray());
                    if (keyValue.Length == 2)
                    {
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079018)) == 0)
                        {
                            // As in get565Data, the event-id value is ignored and a new
                            // configuration object replaces the current one.
                            m_eventid = 566;
                            configurationInformation = new ConfigurationInformation(2003);
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078993)) == 0)
                            Int32.TryParse(keyValue[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079003)) == 0)
                        {
                            m_time = keyValue[1];
                            m_dt = ADSnapshot.ParseDateTime(m_time);
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079100)) == 0)
                        {
                            m_domain_target = keyValue[1];
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403080630)) == 0)
                        {
                            var len = keyValue[1].IndexOf(ResourceStrings.GetString(-1403001605)) + 1;
                            var len1 = keyValue[1].IndexOf(ResourceStrings.GetString(-1403013993));
                            if ((len1 - 2) >= 0)
                                m_object_type = keyValue[1].Substring(len, len1 - len);
                            m_object_type = PropDecryptor.GetNameByGUID(m_object_type);
                        }
                        // In this layout, the key that getData uses for the domain supplies the
                        // user name instead.
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079134)) == 0)
                            m_user = keyValue[1];
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078765)) == 0)
                        {
                            m_domain = keyValue[1];
                            Convert_DomainName_to_UPN();
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078723)) == 0)
                        {
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078708)))
                                m_ct = ChangeType.Create;
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078719)))
                                m_ct = ChangeType.Delete;
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078702)))
                            {
                                m_props.Add(ResourceStrings.GetString(-1403012684));
                                m_ct = ChangeType.Delete;
                            }
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078681)))
                            {
                                m_props.Add(ResourceStrings.GetString(-1403012684));
                                m_ct = ChangeType.Delete;
                            }
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078664)))
                                m_ct = ChangeType.Modify;
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403080519)))
                                m_ct = ChangeType.Modify;
                        }
                        // parsing value of deleted attribute
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078746)) == 0 && m_ct == ChangeType.Delete)
                        {
                            // Same deleted-attribute walk as in getData. It needs the operation
                            // pair to have set Delete earlier in the string.
                            var values = keyValue[1].Split(ResourceStrings.GetString(-1403001605).ToCharArray());
                            if (values.Length >= 3)
                            {
                                for (var i = 2; i < values.Length; i++)
                                {
                                    if (values[i].IndexOf(ResourceStrings.GetString(-1403013993)) >= 0)
                                    {
                                        var guid = values[i].Substring(0, values[i].IndexOf(ResourceStrings.GetString(-1403013993)));
                                        var prop = PropDecryptor.GetNameByGUID(guid);
                                        if (!string.IsNullOrEmpty(prop))
                                        {
                                            m_props.Add(prop);
                                        }
                                    }
                                }
                            }
                        }

                        // Called last for each pair, so the logon user it stores helps only the
                        // domain pairs that follow.
                        get4662LogonUser(keyValue);
                    }
                }
            }
        }

        /// <summary>
        /// Handles a layout whose key names depend on the event id: is566 selects between two key
        /// sets for object GUID, user, domain and operation. It also recognises Undelete, flags
        /// tombstone reanimation, collects deleted attributes and, for creations, reads the new
        /// object's GUID.
        /// </summary>
        private void getData1()
        {
            string[] pairs = m_str.Split(ResourceStrings.GetString(-1403022565).ToCharArray());
            foreach (string pair in pairs)
            {
                if (pair.Length > 0)
                {
                    string[] keyValue = pair.Split(ResourceStrings.GetString(-1403022573).ToCharArray());
                    if (keyValue.Length == 2)
                    {
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079018)) == 0)
                            m_eventid = Convert.ToInt32(keyValue[1]);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078993)) == 0)
                            Int32.TryParse(keyValue[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079003)) == 0)
                        {
                            m_time = keyValue[1];
                            m_dt = ADSnapshot.ParseDateTime(m_time);
                        }

                        // Recomputed for every pair from the event id read so far. While m_eventid
                        // is still -1, pairs are matched against the second key set, so the
                        // event-id pair must come first for the first set to apply.
                        bool is566 = m_eventid.ToString() == ResourceStrings.GetString(-1403079153);

                        string objectKey = is566 ? ResourceStrings.GetString(-1403079100) : ResourceStrings.GetString(-1403079048);
                        if (keyValue[0].CompareTo(objectKey) == 0 &&
                            keyValue[1].IndexOf(ResourceStrings.GetString(-1403013993)) - 2 >= 0)
                            ObjectGuid = new Guid(keyValue[1].Substring(2, keyValue[1].IndexOf(ResourceStrings.GetString(-1403013993)) - 2));

                        // The logon id is taken only for event id 566, passes through toSid, and
                        // its key is compared ignoring case.
                        if (m_eventid == 566 && keyValue[0].Equals(ResourceStrings.GetString(-1403079163), StringComparison.OrdinalIgnoreCase))
                            SetLogonId(toSid(keyValue[1]));

                        string userKey = is566 ? ResourceStrings.GetString(-1403079163) : ResourceStrings.GetString(-1403079144);
                        if (keyValue[0].CompareTo(userKey) == 0)
                            m_user = keyValue[1];

                        string domainKey = is566 ? ResourceStrings.GetString(-1403079134) : ResourceStrings.GetString(-1403079121);
                        if (keyValue[0].CompareTo(domainKey) == 0)
                        {
                            m_domain = keyValue[1];
                            Convert_DomainName_to_UPN();
                        }

                        string operationKey = is566 ? ResourceStrings.GetString(-1403079111) : ResourceStrings.GetString(-1403079134);
                        if (keyValue[0].CompareTo(operationKey) == 0)
                        {
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078708)))
                                m_ct = ChangeType.Create;
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078719)))
                                m_ct = ChangeType.Delete;
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078702)))
                            {
                                m_props.Add(ResourceStrings.GetString(-1403012684));
                                m_ct = ChangeType.Delete;
                            }
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078681)))
                            {
                                m_props.Add(ResourceStrings.GetString(-1403012684));
                                m_ct = ChangeType.Delete;
                            }
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078664)))
                                m_ct = ChangeType.Modify;
                            // Undelete
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078771)))
                                m_ct = ChangeType.Undelete;
                            // Tested after the Undelete prefix, so a value matching both prefixes
                            // ends as Delete.
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078754)))
                                m_ct = ChangeType.Delete;
                        }

                        // For Undelete, the details value is split like a deleted-attribute value,
                        // but only the second piece is inspected. Its text before the marker is
                        // compared, ignoring case, with m_replValueMetadataName and
                        // m_replAttributeBlockName. A match sets m_is_reanimate_tombstone, which
                        // TryConcateWithTombstoneEntry reads on the other entry.
                        string detailsKey = ResourceStrings.GetString(-1403078765);
                        if (keyValue[0].CompareTo(detailsKey) == 0 && m_ct == ChangeType.Undelete)
                        {
                            var values = keyValue[1].Split(ResourceStrings.GetString(-1403001605).ToCharArray());
                            if (values.Length >= 3)
                            {
                                if (values[1].IndexOf(ResourceStrings.GetString(-1403013993)) >= 0)
                                {
                                    var guid = values[1].Substring(0, values[1].IndexOf(ResourceStrings.GetString(-1403013993)));
                                    if (guid.Equals(m_replValueMetadataName, StringComparison.OrdinalIgnoreCase) ||
                                        guid.Equals(m_replAttributeBlockName, StringComparison.OrdinalIgnoreCase))
                                    {
                                        m_is_reanimate_tombstone = true;
                                    }
                                }
                            }
                        }

                        // In the 566 layout, the deleted-attribute list comes from a different key
                        // than the Undelete details, which the block above has already handled
                        // with the first key.
                        if (is566)
                            detailsKey = ResourceStrings.GetString(-1403078746);
                        // parsing value of deleted attribute
                        if (keyValue[0].CompareTo(detailsKey) == 0 && m_ct == ChangeType.Delete)
                        {
                            var values = keyValue[1].Split(ResourceStrings.GetString(-1403001605).ToCharArray());
                            if (values.Length >= 3)
                            {
                                for (var i = 2; i < values.Length; i++)
                                {
                                    if (values[i].IndexOf(ResourceStrings.GetString(-1403013993)) >= 0)
                                    {
                                        var guid = values[i].Substring(0, values[i].IndexOf(ResourceStrings.GetString(-1403013993)));
                                        var prop = PropDecryptor.GetNameByGUID(guid);
                                        if (!string.IsNullOrEmpty(prop))
                                        {
                                            m_props.Add(prop);
                                        }
                                    }
                                }
                            }
                        }

                        // For Create, the new object's GUID is read by dropping the first two
                        // characters and the last one: a 39-character value gives Substring(2,
                        // 36). It overwrites any GUID taken earlier from the object key, and it
                        // needs the operation pair to have set Create first.
                        string newKey = is566 ? ResourceStrings.GetString(-1403078746) : ResourceStrings.GetString(-1403078723);
                        if (keyValue[0].CompareTo(newKey) == 0 && m_ct == ChangeType.Create && keyValue[1].Length - 3 > 0)
                        {
                            ObjectGuid = new Guid(keyValue[1].Substring(2, keyValue[1].Length - 3));
                        }

                        // get caller`s login form scope
                        get4662LogonUser(keyValue);
                    }
                }
            }
        }

        /// <summary>
        /// по строке события получаем DomainName и преобразуем в UPN
        /// </summary>
        private void Convert_DomainName_to_UPN()
        {
            // Acts only when both the logon user and the domain are known and the domain equals
            // one specific resource string, compared ignoring case. A logon user of the form A\B
            // then replaces m_domain with A and m_user with B. A value with no backslash, or with
            // more than one, leaves both untouched. A user pair that comes later still overwrites
            // m_user.
            if (!string.IsNullOrEmpty(m_logonuser) && !string.IsNullOrEmpty(m_domain))
            {
                if (m_domain.Equals(ResourceStrings.GetString(-1403032996), StringComparison.CurrentCultureIgnoreCase))
                {
                    var user_domain = m_logonuser.Split(new[] { '\\' });
                    if (user_domain != null)
                    {
                        if (user_domain.Length == 2)
                        {
                            m_domain = user_domain[0];
                            m_user = user_domain[1];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// получаем из строки события логин, с которого производилось действие
        /// </summary>
        /// <param name="pair"></param>
        private void get4662LogonUser(string[] pair)
        {
            // Called for each pair by most parsers. getData7 to getData12 never call it, so
            // m_logonuser stays empty there and Convert_DomainName_to_UPN changes nothing for
            // them.
            if (pair[0].CompareTo(ResourceStrings.GetString(-1403078736)) == 0)
            {
                m_logonuser = pair[1];
            }
        }

        /// <summary>
        /// Static helper that reads byteString as hexadecimal pairs and builds a
        /// RawSecurityDescriptor from byte offset 8, so the first eight bytes (sixteen hex digits)
        /// are skipped. It returns the full SDDL text. Any failure, such as an odd length, a
        /// non-hex digit or an invalid descriptor, is traced and yields an empty string.
        /// </summary>
        public static string GetSDDLSecurityDescriptor(string byteString)
        {
            string sddl = string.Empty;
            try
            {
                List<byte> bytes = new List<byte>();
                for (int i = 0; i < byteString.Length; i += 2)
                {
                    // The input 0A1F gives the bytes 0x0A and 0x1F. With an odd length, the last
                    // Substring call throws, and the catch returns the empty string.
                    string hex = byteString.Substring(i, 2);
                    bytes.Add(byte.Parse(hex, NumberStyles.AllowHexSpecifier));
                }
                RawSecurityDescriptor descriptor = new RawSecurityDescriptor(bytes.ToArray(), 8);
                sddl = descriptor.GetSddlForm(AccessControlSections.All);
            }
            catch (Exception ex)
            {
                Trace.TraceInformation(ResourceStrings.GetString(-1403078841) + ex.ToString());
            }
            return sddl;
        }

        /// <summary>
        /// Parser with optional tracing. It reads a raw logon id, the object GUID from two keys,
        /// Undelete and tombstone flags, and deleted attributes, including a special case that adds
        /// three properties. For creations it also stores the object's canonical name in EventData.
        /// </summary>
        private void getData2()
        {
            string[] pairs = m_str.Split(ResourceStrings.GetString(-1403022565).ToCharArray());
            // TraceEvents must equal 1 to enable the extra trace lines. The setting is fetched
            // from the RegistryKeysManager singleton each time this parser runs.
            bool debug = (Singleton<RegistryKeysManager>.Instance.ManagementObjectKeys.TraceEvents == 1);

            if (debug)
                Trace.TraceInformation(ResourceStrings.GetString(-1403078815));

            foreach (string pair in pairs)
            {
                if (pair.Length > 0)
                {
                    string[] keyValue = pair.Split(ResourceStrings.GetString(-1403022573).ToCharArray());
                    if (keyValue.Length == 2)
                    {
                        // Here the logon id is stored as read, without toSid.
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079048)) == 0)
                            SetLogonId(keyValue[1]);

                        // get event id
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079018)) == 0)
                            m_eventid = Convert.ToInt32(keyValue[1]);

                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078993)) == 0)
                            Int32.TryParse(keyValue[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079003)) == 0)
                        {
                            m_time = keyValue[1];
                            m_dt = ADSnapshot.ParseDateTime(m_time);
                        }
                        // This GUID source applies only if m_ct is already Create, which requires
                        // the operation pair to come before it. The GUID from the next key is
                        // taken whatever the change type, and whichever of the two pairs comes
                        // later wins.
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079111)) == 0 &&
                            m_ct == ChangeType.Create &&
                            keyValue[1].IndexOf(ResourceStrings.GetString(-1403013993)) - 2 >= 0)
                            ObjectGuid = new Guid(keyValue[1].Substring(2, keyValue[1].IndexOf(ResourceStrings.GetString(-1403013993)) - 2));
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079067)) == 0 &&
                            keyValue[1].IndexOf(ResourceStrings.GetString(-1403013993)) - 2 >= 0)
                            ObjectGuid = new Guid(keyValue[1].Substring(2, keyValue[1].IndexOf(ResourceStrings.GetString(-1403013993)) - 2));

                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078991)) == 0)
                            m_user = keyValue[1];
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079100)) == 0)
                        {
                            m_domain = keyValue[1];
                            Convert_DomainName_to_UPN();
                        }

                        // scope
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079121)) == 0)
                        {
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078708)))
                                m_ct = ChangeType.Create;
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078719)))
                                m_ct = ChangeType.Delete;
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078702)))
                            {
                                m_props.Add(ResourceStrings.GetString(-1403012684));
                                m_ct = ChangeType.Delete;
                            }
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078681)))
                            {
                                m_props.Add(ResourceStrings.GetString(-1403012684));
                                m_ct = ChangeType.Delete;
                            }
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078664)))
                                m_ct = ChangeType.Modify;
                            // Undelete
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078771)))
                                m_ct = ChangeType.Undelete;
                            // Tested after Undelete, so a value matching both prefixes ends as
                            // Delete.
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078754)))
                                m_ct = ChangeType.Delete;
                        }

                        // One key serves both the Undelete check and the deleted-attribute walk.
                        // Which block runs depends on m_ct at the moment the pair is reached.
                        string detailsKey = ResourceStrings.GetString(-1403079134);
                        if (keyValue[0].CompareTo(detailsKey) == 0 && m_ct == ChangeType.Undelete)
                        {
                            var values = keyValue[1].Split(ResourceStrings.GetString(-1403001605).ToCharArray());
                            if (values.Length >= 3)
                            {
                                if (values[1].IndexOf(ResourceStrings.GetString(-1403013993)) >= 0)
                                {
                                    var guid = values[1].Substring(0, values[1].IndexOf(ResourceStrings.GetString(-1403013993)));
                                    if (guid.Equals(m_replValueMetadataName, StringComparison.OrdinalIgnoreCase) ||
                                        guid.Equals(m_replAttributeBlockName, StringComparison.OrdinalIgnoreCase))
                                    {
                                        m_is_reanimate_tombstone = true;
                                    }
                                }
                            }
                        }
                        // parsing value of deleted attribute
                        if (keyValue[0].CompareTo(detailsKey) == 0 && m_ct == ChangeType.Delete)
                        {
                            // When the value starts with this marker and contains both of the
                            // other two markers after its first character (ignoring case), three
                            // fixed property names are added. The GUID walk below still runs
                            // afterwards and may add more names.
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078754)))
                            {
                                m_ct = ChangeType.Delete;
                                if (keyValue[1].IndexOf(ResourceStrings.GetString(-1403078906), StringComparison.OrdinalIgnoreCase) > 0 &&
                                    keyValue[1].IndexOf(ResourceStrings.GetString(-1403078851), StringComparison.OrdinalIgnoreCase) > 0)
                                {
                                    m_props.Add(ResourceStrings.GetString(-1403014610));
                                    m_props.Add(ResourceStrings.GetString(-1403014589));
                                    m_props.Add(ResourceStrings.GetString(-1403014543));
                                }
                            }
                            var values = keyValue[1].Split(ResourceStrings.GetString(-1403001605).ToCharArray());
                            if (values.Length >= 3)
                            {
                                for (var i = 2; i < values.Length; i++)
                                {
                                    if (values[i].IndexOf(ResourceStrings.GetString(-1403013993)) >= 0)
                                    {
                                        var guid = values[i].Substring(0, values[i].IndexOf(ResourceStrings.GetString(-1403013993)));
                                        // With tracing on, each GUID and the name it resolves to
                                        // are logged, including lookups that return empty and add
                                        // nothing.
                                        if (debug)
                                            Trace.TraceInformation(ResourceStrings.GetString(-1403080496) + guid);
                                        var prop = PropDecryptor.GetNameByGUID(guid);
                                        if (debug)
                                            Trace.TraceInformation(ResourceStrings.GetString(-1403080575) + prop);
                                        if (!string.IsNullOrEmpty(prop))
                                        {
                                            m_props.Add(prop);
                                        }
                                    }
                                }
                            }
                        }

                        // For creations, the value is converted by ADDumperClass.ConvertName and
                        // stored under CanonicalName with Dictionary.Add, which throws
                        // ArgumentException if that key is already filled, for example by a
                        // repeated pair. CompareToObj uses this name for 4662 creations that carry
                        // no object GUID.
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078765)) == 0 && m_ct == ChangeType.Create)
                        {
                            string objectclass;
                            ADDumperClass.ConvertName(keyValue[1], out objectclass);
                            this.EventData.Add(EventDataKeys.CanonicalName, objectclass);
                        }

                        // get caller`s login form scope
                        get4662LogonUser(keyValue);
                    }
                }
            }
        }

        /// <summary>
        /// Deletion parser: m_ct is set to Delete first and no pair changes it. It reads the target
        /// account and domain, the object SID from the index-2-to-marker slice, the acting user and
        /// domain, and a logon id converted by toSid.
        /// </summary>
        private void getData3()
        {
            m_ct = ChangeType.Delete;
            string[] pairs = m_str.Split(ResourceStrings.GetString(-1403022565).ToCharArray());
            foreach (string pair in pairs)
            {
                if (pair.Length > 0)
                {
                    string[] keyValue = pair.Split(ResourceStrings.GetString(-1403022573).ToCharArray());
                    if (keyValue.Length == 2)
                    {
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079018)) == 0)
                            m_eventid = Convert.ToInt32(keyValue[1]);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078993)) == 0)
                            Int32.TryParse(keyValue[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079003)) == 0)
                        {
                            m_time = keyValue[1];
                            m_dt = ADSnapshot.ParseDateTime(m_time);
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078982)) == 0)
                        {
                            m_user_target = keyValue[1];
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078991)) == 0)
                        {
                            m_domain_target = keyValue[1];
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079100)) == 0 &&
                            keyValue[1].IndexOf(ResourceStrings.GetString(-1403013993)) - 2 >= 0)
                            SetObjectSid(keyValue[1].Substring(2, keyValue[1].IndexOf(ResourceStrings.GetString(-1403013993)) - 2));
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079048)) == 0)
                            m_user = keyValue[1];
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079077)) == 0)
                        {
                            m_domain = keyValue[1];
                            Convert_DomainName_to_UPN();
                        }
                        // toSid turns a (hi,low) value into one number; any value without a comma
                        // is stored as it is.
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079058)) == 0)
                            SetLogonId(toSid(keyValue[1]));

                        get4662LogonUser(keyValue);
                    }
                }
            }
        }

        /// <summary>
        /// Same fields as getData3 under different keys, but the SID and logon id are stored
        /// exactly as read, with no slicing or toSid.
        /// </summary>
        private void getData4()
        {
            m_ct = ChangeType.Delete;
            string[] pairs = m_str.Split(ResourceStrings.GetString(-1403022565).ToCharArray());
            foreach (string pair in pairs)
            {
                if (pair.Length > 0)
                {
                    string[] keyValue = pair.Split(ResourceStrings.GetString(-1403022573).ToCharArray());
                    if (keyValue.Length == 2)
                    {
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079018)) == 0)
                            m_eventid = Convert.ToInt32(keyValue[1]);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078993)) == 0)
                            Int32.TryParse(keyValue[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079003)) == 0)
                        {
                            m_time = keyValue[1];
                            m_dt = ADSnapshot.ParseDateTime(m_time);
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078982)) == 0)
                        {
                            m_user_target = keyValue[1];
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078991)) == 0)
                        {
                            m_domain_target = keyValue[1];
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079100)) == 0)
                            SetObjectSid(keyValue[1]);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079077)) == 0)
                            m_user = keyValue[1];
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079058)) == 0)
                        {
                            m_domain = keyValue[1];
                            Convert_DomainName_to_UPN();
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079067)) == 0)
                            SetLogonId(keyValue[1]);

                        get4662LogonUser(keyValue);
                    }
                }
            }
        }

        /// <summary>
        /// Leaves m_ct at None and records only the event id, time, acting user and domain, and a
        /// toSid logon id. The domain here is not passed to Convert_DomainName_to_UPN.
        /// </summary>
        private void getData5()
        {
            string[] pairs = m_str.Split(ResourceStrings.GetString(-1403022565).ToCharArray());
            foreach (string pair in pairs)
            {
                if (pair.Length > 0)
                {
                    string[] keyValue = pair.Split(ResourceStrings.GetString(-1403022573).ToCharArray());
                    if (keyValue.Length == 2)
                    {
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079018)) == 0)
                            m_eventid = Convert.ToInt32(keyValue[1]);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078993)) == 0)
                            Int32.TryParse(keyValue[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079003)) == 0)
                        {
                            m_time = keyValue[1];
                            m_dt = ADSnapshot.ParseDateTime(m_time);
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079048)) == 0)
                            m_user = keyValue[1];
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079077)) == 0)
                            m_domain = keyValue[1];
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079058)) == 0)
                            SetLogonId(toSid(keyValue[1]));

                        get4662LogonUser(keyValue);
                    }
                }
            }
        }

        /// <summary>
        /// Like getData5 with different keys and a raw logon id. m_ct also stays None and the
        /// domain is not rewritten.
        /// </summary>
        private void getData6()
        {
            string[] pairs = m_str.Split(ResourceStrings.GetString(-1403022565).ToCharArray());
            foreach (string pair in pairs)
            {
                if (pair.Length > 0)
                {
                    string[] keyValue = pair.Split(ResourceStrings.GetString(-1403022573).ToCharArray());
                    if (keyValue.Length == 2)
                    {
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079018)) == 0)
                            m_eventid = Convert.ToInt32(keyValue[1]);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078993)) == 0)
                            Int32.TryParse(keyValue[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079003)) == 0)
                        {
                            m_time = keyValue[1];
                            m_dt = ADSnapshot.ParseDateTime(m_time);
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078991)) == 0)
                            m_user = keyValue[1];
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079100)) == 0)
                            m_domain = keyValue[1];
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079048)) == 0)
                            SetLogonId(keyValue[1]);

                        get4662LogonUser(keyValue);
                    }
                }
            }
        }

        /// <summary>
        /// Parser for the 4662 layout. The event id is fixed at 4662 with a version-2008
        /// configuration, the pairing CompareToObj uses for type comparison. The object type GUID
        /// is kept as raw text, and CompareToObj converts it to a name. There is no Undelete or
        /// deleted-attribute handling.
        /// </summary>
        private void get4662Data()
        {
            string[] pairs = m_str.Split(ResourceStrings.GetString(-1403022565).ToCharArray());
            foreach (string pair in pairs)
            {
                if (pair.Length > 0)
                {
                    string[] keyValue = pair.Split(ResourceStrings.GetString(-1403022573).ToCharArray());
                    if (keyValue.Length == 2)
                    {
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079018)) == 0)
                        {
                            m_eventid = 4662;
                            configurationInformation = new ConfigurationInformation(2008);
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078993)) == 0)
                            Int32.TryParse(keyValue[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079003)) == 0)
                        {
                            m_time = keyValue[1];
                            m_dt = ADSnapshot.ParseDateTime(m_time);
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078765)) == 0)
                        {
                            // Same first-separator-to-marker slice as get565Data: a separator at
                            // index 1 and a marker at 38 give 36 characters.
                            var len = keyValue[1].IndexOf(ResourceStrings.GetString(-1403001605)) + 1;
                            var len1 = keyValue[1].IndexOf(ResourceStrings.GetString(-1403013993));
                            if ((len1 - 2) >= 0)
                                m_object_type = keyValue[1].Substring(len, len1 - len);
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078991)) == 0)
                            m_user = keyValue[1];
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079100)) == 0)
                        {
                            m_domain = keyValue[1];
                            Convert_DomainName_to_UPN();
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079048)) == 0)
                            SetLogonId(keyValue[1]);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079121)) == 0)
                        {
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078708)))
                                m_ct = ChangeType.Create;
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078719)))
                                m_ct = ChangeType.Delete;
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078702)))
                            {
                                m_props.Add(ResourceStrings.GetString(-1403012684));
                                m_ct = ChangeType.Delete;
                            }
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078681)))
                            {
                                m_props.Add(ResourceStrings.GetString(-1403012684));
                                m_ct = ChangeType.Delete;
                            }
                            if (keyValue[1].StartsWith(ResourceStrings.GetString(-1403078664)))
                                m_ct = ChangeType.Modify;
                        }

                        get4662LogonUser(keyValue);
                    }
                }
            }
        }

        /// <summary>
        /// Deletion parser that prefers an unescaped target name carrying a required prefix, and
        /// otherwise falls back to a slice of another field. It reads the SID from a slice and the
        /// logon id through toSid.
        /// </summary>
        private void getData7()
        {
            m_ct = ChangeType.Delete;
            string[] pairs = m_str.Split(ResourceStrings.GetString(-1403022565).ToCharArray());
            foreach (string pair in pairs)
            {
                if (pair.Length > 0)
                {
                    string[] keyValue = pair.Split(ResourceStrings.GetString(-1403022573).ToCharArray());
                    if (keyValue.Length == 2)
                    {
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079018)) == 0)
                            m_eventid = Convert.ToInt32(keyValue[1]);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078993)) == 0)
                            Int32.TryParse(keyValue[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079003)) == 0)
                        {
                            m_time = keyValue[1];
                            m_dt = ADSnapshot.ParseDateTime(m_time);
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078982)) == 0)
                        {
                            m_user_target = keyValue[1];
                            if (!string.IsNullOrEmpty(m_user_target))
                            {
                                // The target name is unescaped and kept only if it starts with a
                                // fixed prefix, compared ignoring case. Otherwise it is emptied so
                                // that the fallback below can fill it.
                                m_user_target = CharacterEscaper.UnescapeString(m_user_target);
                                if (!string.IsNullOrEmpty(m_user_target)
                                    && !m_user_target.StartsWith(ResourceStrings.GetString(-1403053188), StringComparison.OrdinalIgnoreCase))
                                    m_user_target = string.Empty;
                            }
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078991)) == 0)
                        {
                            // The fallback applies only while m_user_target is empty when this
                            // pair is reached; if the primary pair comes later, it overwrites the
                            // fallback. The fallback is the index-2-to-marker slice, or empty when
                            // the marker is missing or sits before index 2.
                            if (string.IsNullOrEmpty(m_user_target))
                            {
                                if (keyValue[1].IndexOf(ResourceStrings.GetString(-1403013993)) - 2 >= 0)
                                    m_user_target =
                                        keyValue[1].Substring(2, keyValue[1].IndexOf(ResourceStrings.GetString(-1403013993)) - 2);
                                else
                                    m_user_target = string.Empty;
                            }
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079048)) == 0)
                        {
                            m_domain_target = keyValue[1];
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079077)) == 0 &&
                            keyValue[1].IndexOf(ResourceStrings.GetString(-1403013993)) - 2 >= 0)
                            SetObjectSid(keyValue[1].Substring(2, keyValue[1].IndexOf(ResourceStrings.GetString(-1403013993)) - 2));
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079058)) == 0)
                            m_user = keyValue[1];
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079067)) == 0)
                        {
                            m_domain = keyValue[1];
                            Convert_DomainName_to_UPN();
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403080639)) == 0)
                            SetLogonId(toSid(keyValue[1]));
                    }
                }
            }
        }

        /// <summary>
        /// Same approach as getData7 with a different key layout. Here the fallback target is the
        /// raw value, and the SID and logon id are stored as read.
        /// </summary>
        private void getData8()
        {
            m_ct = ChangeType.Delete;
            string[] pairs = m_str.Split(ResourceStrings.GetString(-1403022565).ToCharArray());
            foreach (string pair in pairs)
            {
                if (pair.Length > 0)
                {
                    string[] keyValue = pair.Split(ResourceStrings.GetString(-1403022573).ToCharArray());
                    if (keyValue.Length == 2)
                    {
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079018)) == 0)
                            m_eventid = Convert.ToInt32(keyValue[1]);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078993)) == 0)
                            Int32.TryParse(keyValue[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079003)) == 0)
                        {
                            m_time = keyValue[1];
                            m_dt = ADSnapshot.ParseDateTime(m_time);
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078982)) == 0)
                        {
                            m_user_target = keyValue[1];
                            if (!string.IsNullOrEmpty(m_user_target))
                            {
                                m_user_target = CharacterEscaper.UnescapeString(m_user_target);
                                if (!string.IsNullOrEmpty(m_user_target)
                                    && !m_user_target.StartsWith(ResourceStrings.GetString(-1403053188), StringComparison.OrdinalIgnoreCase))
                                    m_user_target = string.Empty;
                            }
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078991)) == 0)
                        {
                            if (string.IsNullOrEmpty(m_user_target))
                            {
                                // The whole value is taken as the target when the prefixed name
                                // was absent or cleared before this pair.
                                m_user_target = keyValue[1];
                            }
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079048)) == 0)
                        {
                            m_domain_target = keyValue[1];
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079077)) == 0)
                            SetObjectSid(keyValue[1]);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079067)) == 0)
                            m_user = keyValue[1];
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403080639)) == 0)
                        {
                            m_domain = keyValue[1];
                            Convert_DomainName_to_UPN();
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079144)) == 0)
                            SetLogonId(keyValue[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Creation parser shared by several constructor branches. Besides the usual fields, it
        /// records the target-domain value as ServerName for event 644.
        /// </summary>
        private void getData9()
        {
            m_ct = ChangeType.Create;
            string[] pairs = m_str.Split(ResourceStrings.GetString(-1403022565).ToCharArray());
            foreach (string pair in pairs)
            {
                if (pair.Length > 0)
                {
                    string[] keyValue = pair.Split(ResourceStrings.GetString(-1403022573).ToCharArray());
                    if (keyValue.Length == 2)
                    {
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079018)) == 0)
                            m_eventid = Convert.ToInt32(keyValue[1]);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078993)) == 0)
                            Int32.TryParse(keyValue[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079003)) == 0)
                        {
                            m_time = keyValue[1];
                            m_dt = ADSnapshot.ParseDateTime(m_time);
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078982)) == 0)
                        {
                            m_user_target = keyValue[1];
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078991)) == 0)
                        {
                            m_domain_target = keyValue[1];
                            // m_eventid must already hold 644, so the event-id pair has to come
                            // before this one in the string.
                            if (m_eventid == 644)
                                SetServerName(keyValue[1]);
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079100)) == 0 &&
                            keyValue[1].IndexOf(ResourceStrings.GetString(-1403013993)) - 2 >= 0)
                            SetObjectSid(keyValue[1].Substring(2, keyValue[1].IndexOf(ResourceStrings.GetString(-1403013993)) - 2));
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079048)) == 0)
                            m_user = keyValue[1];
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079077)) == 0)
                        {
                            m_domain = keyValue[1];
                            Convert_DomainName_to_UPN();
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079058)) == 0)
                            SetLogonId(toSid(keyValue[1]));
                    }
                }
            }
        }

        /// <summary>
        /// Same fields and keys as getData9, but m_ct is Modify and no server name is taken.
        /// </summary>
        private void getData10()
        {
            m_ct = ChangeType.Modify;
            string[] pairs = m_str.Split(ResourceStrings.GetString(-1403022565).ToCharArray());
            foreach (string pair in pairs)
            {
                if (pair.Length > 0)
                {
                    string[] keyValue = pair.Split(ResourceStrings.GetString(-1403022573).ToCharArray());
                    if (keyValue.Length == 2)
                    {
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079018)) == 0)
                            m_eventid = Convert.ToInt32(keyValue[1]);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078993)) == 0)
                            Int32.TryParse(keyValue[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079003)) == 0)
                        {
                            m_time = keyValue[1];
                            m_dt = ADSnapshot.ParseDateTime(m_time);
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078982)) == 0)
                        {
                            m_user_target = keyValue[1];
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078991)) == 0)
                        {
                            m_domain_target = keyValue[1];
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079100)) == 0 &&
                            keyValue[1].IndexOf(ResourceStrings.GetString(-1403013993)) - 2 >= 0)
                            SetObjectSid(keyValue[1].Substring(2, keyValue[1].IndexOf(ResourceStrings.GetString(-1403013993)) - 2));
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079048)) == 0)
                            m_user = keyValue[1];
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079077)) == 0)
                        {
                            m_domain = keyValue[1];
                            Convert_DomainName_to_UPN();
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079058)) == 0)
                            SetLogonId(toSid(keyValue[1]));
                    }
                }
            }
        }

        /// <summary>
        /// Creation parser with raw SID and logon id. For event 4740, the target-domain value also
        /// becomes ServerName.
        /// </summary>
        private void getData11()
        {
            m_ct = ChangeType.Create;
            string[] pairs = m_str.Split(ResourceStrings.GetString(-1403022565).ToCharArray());
            foreach (string pair in pairs)
            {
                if (pair.Length > 0)
                {
                    string[] keyValue = pair.Split(ResourceStrings.GetString(-1403022573).ToCharArray());
                    if (keyValue.Length == 2)
                    {
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079018)) == 0)
                            m_eventid = Convert.ToInt32(keyValue[1]);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078993)) == 0)
                            Int32.TryParse(keyValue[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079003)) == 0)
                        {
                            m_time = keyValue[1];
                            m_dt = ADSnapshot.ParseDateTime(m_time);
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078982)) == 0)
                        {
                            m_user_target = keyValue[1];
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078991)) == 0)
                        {
                            m_domain_target = keyValue[1];
                            // As in getData9, this check sees 4740 only if the event-id pair was
                            // read earlier.
                            if (m_eventid == 4740)
                                SetServerName(keyValue[1]);
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079100)) == 0)
                            SetObjectSid(keyValue[1]);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079077)) == 0)
                            m_user = keyValue[1];
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079058)) == 0)
                        {
                            m_domain = keyValue[1];
                            Convert_DomainName_to_UPN();
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079067)) == 0)
                            SetLogonId(keyValue[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Modification counterpart of getData11, using the same keys but without the server name.
        /// </summary>
        private void getData12()
        {
            m_ct = ChangeType.Modify;
            string[] pairs = m_str.Split(ResourceStrings.GetString(-1403022565).ToCharArray());
            foreach (string pair in pairs)
            {
                if (pair.Length > 0)
                {
                    string[] keyValue = pair.Split(ResourceStrings.GetString(-1403022573).ToCharArray());
                    if (keyValue.Length == 2)
                    {
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079018)) == 0)
                            m_eventid = Convert.ToInt32(keyValue[1]);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078993)) == 0)
                            Int32.TryParse(keyValue[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079003)) == 0)
                        {
                            m_time = keyValue[1];
                            m_dt = ADSnapshot.ParseDateTime(m_time);
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078982)) == 0)
                        {
                            m_user_target = keyValue[1];
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078991)) == 0)
                        {
                            m_domain_target = keyValue[1];
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079100)) == 0)
                            SetObjectSid(keyValue[1]);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079077)) == 0)
                            m_user = keyValue[1];
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079058)) == 0)
                        {
                            m_domain = keyValue[1];
                            Convert_DomainName_to_UPN();
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079067)) == 0)
                            SetLogonId(keyValue[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Deletion parser that stores one value under EventData NewAccountName. The SID is sliced
        /// and the logon id passes through toSid.
        /// </summary>
        private void getData13()
        {
            m_ct = ChangeType.Delete;
            string[] pairs = m_str.Split(ResourceStrings.GetString(-1403022565).ToCharArray());
            foreach (string pair in pairs)
            {
                if (pair.Length > 0)
                {
                    string[] keyValue = pair.Split(ResourceStrings.GetString(-1403022573).ToCharArray());
                    if (keyValue.Length == 2)
                    {
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079018)) == 0)
                            m_eventid = Convert.ToInt32(keyValue[1]);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078993)) == 0)
                            Int32.TryParse(keyValue[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079003)) == 0)
                        {
                            m_time = keyValue[1];
                            m_dt = ADSnapshot.ParseDateTime(m_time);
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078982)) == 0)
                        {
                            m_user_target = keyValue[1];
                        }
                        // Stored through the indexer, so a repeated pair overwrites the earlier
                        // value instead of throwing.
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078991)) == 0)
                            EventData[EventDataKeys.NewAccountName] = keyValue[1];
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079100)) == 0)
                        {
                            m_domain_target = keyValue[1];
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079048)) == 0 &&
                            keyValue[1].IndexOf(ResourceStrings.GetString(-1403013993)) - 2 >= 0)
                            SetObjectSid(keyValue[1].Substring(2, keyValue[1].IndexOf(ResourceStrings.GetString(-1403013993)) - 2));
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079077)) == 0)
                            m_user = keyValue[1];
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079058)) == 0)
                        {
                            m_domain = keyValue[1];
                            Convert_DomainName_to_UPN();
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079067)) == 0)
                            SetLogonId(toSid(keyValue[1]));

                        get4662LogonUser(keyValue);
                    }
                }
            }
        }

        /// <summary>
        /// Like getData13 with different keys. The SID and logon id are stored raw, and the acting
        /// domain is not passed to Convert_DomainName_to_UPN.
        /// </summary>
        private void getData14()
        {
            m_ct = ChangeType.Delete;
            string[] pairs = m_str.Split(ResourceStrings.GetString(-1403022565).ToCharArray());
            foreach (string pair in pairs)
            {
                if (pair.Length > 0)
                {
                    string[] keyValue = pair.Split(ResourceStrings.GetString(-1403022573).ToCharArray());
                    if (keyValue.Length == 2)
                    {
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079018)) == 0)
                            m_eventid = Convert.ToInt32(keyValue[1]);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078993)) == 0)
                            Int32.TryParse(keyValue[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079003)) == 0)
                        {
                            m_time = keyValue[1];
                            m_dt = ADSnapshot.ParseDateTime(m_time);
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078982)) == 0)
                        {
                            m_user_target = keyValue[1];
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078991)) == 0)
                            EventData[EventDataKeys.NewAccountName] = keyValue[1];
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079100)) == 0)
                        {
                            m_domain_target = keyValue[1];
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079048)) == 0)
                            SetObjectSid(keyValue[1]);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079058)) == 0)
                            m_user = keyValue[1];
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079067)) == 0)
                            m_domain = keyValue[1];
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403080639)) == 0)
                            SetLogonId(keyValue[1]);

                        get4662LogonUser(keyValue);
                    }
                }
            }
        }

        /// <summary>
        /// Deletion parser with a sliced SID and a toSid logon id. It adds no EventData entry and
        /// does no UPN rewrite.
        /// </summary>
        private void getData15()
        {
            m_ct = ChangeType.Delete;
            string[] pairs = m_str.Split(ResourceStrings.GetString(-1403022565).ToCharArray());
            foreach (string pair in pairs)
            {
                if (pair.Length > 0)
                {
                    string[] keyValue = pair.Split(ResourceStrings.GetString(-1403022573).ToCharArray());
                    if (keyValue.Length == 2)
                    {
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079018)) == 0)
                            m_eventid = Convert.ToInt32(keyValue[1]);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078993)) == 0)
                            Int32.TryParse(keyValue[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079003)) == 0)
                        {
                            m_time = keyValue[1];
                            m_dt = ADSnapshot.ParseDateTime(m_time);
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078982)) == 0)
                        {
                            m_user_target = keyValue[1];
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079100)) == 0)
                        {
                            m_domain_target = keyValue[1];
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079048)) == 0 &&
                            keyValue[1].IndexOf(ResourceStrings.GetString(-1403013993)) - 2 >= 0)
                            SetObjectSid(keyValue[1].Substring(2, keyValue[1].IndexOf(ResourceStrings.GetString(-1403013993)) - 2));
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079077)) == 0)
                            m_user = keyValue[1];
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079058)) == 0)
                            m_domain = keyValue[1];
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079067)) == 0)
                            SetLogonId(toSid(keyValue[1]));

                        get4662LogonUser(keyValue);
                    }
                }
            }
        }

        /// <summary>
        /// Deletion parser in which two different keys both write the logon id, so the pair
        /// appearing later in the string wins. The SID is stored raw and the domain is not
        /// rewritten.
        /// </summary>
        private void getData16()
        {
            m_ct = ChangeType.Delete;
            string[] pairs = m_str.Split(ResourceStrings.GetString(-1403022565).ToCharArray());
            foreach (string pair in pairs)
            {
                if (pair.Length > 0)
                {
                    string[] keyValue = pair.Split(ResourceStrings.GetString(-1403022573).ToCharArray());
                    if (keyValue.Length == 2)
                    {
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079018)) == 0)
                            m_eventid = Convert.ToInt32(keyValue[1]);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078993)) == 0)
                            Int32.TryParse(keyValue[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079003)) == 0)
                        {
                            m_time = keyValue[1];
                            m_dt = ADSnapshot.ParseDateTime(m_time);
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078982)) == 0)
                        {
                            m_user_target = keyValue[1];
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079100)) == 0)
                        {
                            m_domain_target = keyValue[1];
                        }
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403078991)) == 0)
                            SetLogonId(keyValue[1]);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079048)) == 0)
                            SetObjectSid(keyValue[1]);
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079058)) == 0)
                            m_user = keyValue[1];
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403079067)) == 0)
                            m_domain = keyValue[1];
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403080639)) == 0)
                            SetLogonId(keyValue[1]);

                        get4662LogonUser(keyValue);
                    }
                }
            }
        }

        /// <summary>
        /// проверка на конфигурацию составного события для домен контроллера.
        /// </summary>
        private void getContextData()
        {
            string[] pairs = m_str.Split(ResourceStrings.GetString(-1403022565).ToCharArray());
            foreach (string pair in pairs)
            {
                if (pair.Length > 0)
                {
                    string[] keyValue = pair.Split(ResourceStrings.GetString(-1403022573).ToCharArray());
                    if (keyValue.Length == 2)
                        if (keyValue[0].CompareTo(ResourceStrings.GetString(-1403080620)) == 0)
                        {
                            // A missing or non-numeric version gives 0, which CompareToObj treats
                            // as unknown because it requires a positive version.
                            int vers = 0;
                            int.TryParse(keyValue[1], out vers);
                            configurationInformation = new ConfigurationInformation(vers);
                        }
                }
            }
        }
        /// <summary>
        /// Функция сравнение полученного события с объектом ActiveDirectory, сформированного в процессе анализа ActiveDirectory.
        /// </summary>
        /// <param name="adce"></param>
        /// <returns></returns>
        public bool CompareToObj(ADChangeElem adce)
        {
            // Chooses one of three tests. A 4662 creation with no object GUID but a canonical name
            // compares adce.strObjectPath with the unescaped name. Otherwise, if an object type
            // and a positive version are known, the type is compared. Otherwise adce.strObjectGuid
            // is compared with ObjectGuid formatted by a resource format string. All tests ignore
            // case, and any exception is traced and returns false.
            bool b = false;
            try
            {

                if (m_eventid == 4662 &&
                    m_ct == ChangeType.Create &&
                    ObjectGuid == Guid.Empty &&
                    EventData.ContainsKey(EventDataKeys.CanonicalName))
                {
                    string dn = EventData[EventDataKeys.CanonicalName];
                    if (!string.IsNullOrEmpty(dn))
                    {
                        // The stored name is unescaped before comparison so it can match the plain
                        // path held by adce.
                        dn = CharacterEscaper.UnescapeString(dn);
                    }
                    b = adce.strObjectPath.Equals(dn, StringComparison.OrdinalIgnoreCase);
                }
                else if (!string.IsNullOrEmpty(m_object_type) && configurationInformation != null && configurationInformation.OsVersion > 0)
                {
                    // Only these id/version pairs, which the parsers set together, compare adce's
                    // type with the name looked up for m_object_type. getData's version-0
                    // configuration never reaches this branch because of the positive-version
                    // check above.
                    if (((m_eventid == 566 && configurationInformation.OsVersion == 2003)
                        || (m_eventid == 4662 && configurationInformation.OsVersion == 2008)
                        || (m_eventid == 565 && configurationInformation.OsVersion == 2000)))
                    {

                        b = adce.strObjectType.Equals(PropDecryptor.GetNameByGUID(m_object_type), StringComparison.OrdinalIgnoreCase);
                    }
                    else
                    {
                        // For any other id/version mix the result does not depend on adce: it is
                        // true only when the looked-up type name equals one fixed resource string.
                        b = (PropDecryptor.GetNameByGUID(m_object_type).Equals(ResourceStrings.GetString(-1403023751), StringComparison.OrdinalIgnoreCase));
                    }


                }
                else
                    b = adce.strObjectGuid.Equals(ObjectGuid.ToString(ResourceStrings.GetString(-1403033004)), StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ResourceStrings.GetString(-1403080600), ex.ToString());
                b = false;
            }
            return b;
        }

        /// <summary>
        /// Конфигурация мастера каталога и версия ОС
        /// </summary>
        public class ConfigurationInformation
        {
            /// <summary>
            /// Holds the version number that the parsers and CompareToObj test against 2000, 2003
            /// and 2008. The field is public and writable.
            /// </summary>
            public ConfigurationInformation(int vers)
            {
                this.OsVersion = vers;
            }
            /// <summary>
            /// Tested for 2000, 2003 and 2008 and for being positive. getData sets 0, and so does a
            /// non-numeric context version.
            /// </summary>
            public int OsVersion;
        }

        /// <summary>
        /// контроллер домена на котором обрабатываеться эта запись.
        /// </summary>
        public string DomainControllerName { get; set; }
        /// <summary>
        /// данные от генератора события
        /// </summary>
        public IDictionary<EventDataKeys, string> EventData
        {
            get
            {
                // Created on first access, so EventData never returns null, and ContainsKey in
                // CompareToObj works on entries that stored nothing.
                if (eventData == null)
                {
                    eventData = new Dictionary<EventDataKeys, string>();
                }
                return eventData;
            }
        }
        /// <summary>
        /// Ключ данных от генератора события, для получения данных из EventData
        /// </summary>
        public enum EventDataKeys
        {
            /// <summary>
            /// Written by getData13 and getData14 through the indexer.
            /// </summary>
            NewAccountName,
            /// <summary>
            /// Written by getData2 for creations and read by CompareToObj.
            /// </summary>
            CanonicalName
        };
        /// <summary>
        /// Guid.Empty until a parser reads one. For a 4662 creation, CompareToObj takes Guid.Empty
        /// as the cue to compare by canonical name.
        /// </summary>
        public Guid ObjectGuid { get; set; }
        /// <summary>
        /// Read-only to callers; set by the SID constructor or by the parsers through SetObjectSid,
        /// either raw or as a slice of the value.
        /// </summary>
        public string ObjectSid
        {
            get { return _sid; }
        }
        private void SetObjectSid(string a)
        {
            _sid = a;
        }
        /// <summary>
        /// Holds either the raw value or the toSid result, depending on which parser ran.
        /// </summary>
        public string LogonId { get { return _logonId; } }
        private void SetLogonId(string a)
        {
            _logonId = a;
        }
        /// <summary>
        /// Set only by getData9 for event 644 and by getData11 for event 4740.
        /// </summary>
        public string ServerName { get { return _serverName; } }
        private void SetServerName(string a)
        {
            _serverName = a;
        }

        /// <summary>
        /// Public and replaceable. Several parsers assign new instances, and CompareToObj reads
        /// OsVersion from whichever object is current.
        /// </summary>
        public ConfigurationInformation configurationInformation;

        /// <summary>
        /// является ли это событие реанимацией тумбстоуна
        /// </summary>
        public bool m_is_reanimate_tombstone = false;

        /// <summary>
        /// Собранная строка о событии с КД.
        /// </summary>
        public string m_str;

        /// <summary>
        /// Event ID
        /// </summary>
        public long m_eventid;

        /// <summary>
        /// Event timestamp
        /// </summary>
        public Int32 m_timestamp;

        /// <summary>
        /// Свойства объекта, с которыми было проведено действие.
        /// </summary>
        public List<string> m_props;

        /// <summary>
        /// Домен пользователя, от имени которого произошло событие
        /// </summary>
        public string m_domain;

        /// <summary>
        /// переменная, что бы избежать постоянного парсинга по строке для создания объекта UPN 
        /// </summary>
        private string m_logonuser = string.Empty;

        /// <summary>
        /// Compared, ignoring case, with the GUID text in Undelete details by getData1 and getData2
        /// to detect tombstone reanimation.
        /// </summary>
        private string m_replValueMetadataName = ResourceStrings.GetString(-1403078208);

        /// <summary>
        /// Second name accepted by the same reanimation check as m_replValueMetadataName.
        /// </summary>
        private string m_replAttributeBlockName = ResourceStrings.GetString(-1403078153);

        /// <summary>
        /// Пользователь, от имени которого произошло событие
        /// </summary>
        public string m_user;

        /// <summary>
        /// Время
        /// </summary>
        public string m_time;

        /// <summary>
        /// Время типа Date
        /// </summary>
        public System.DateTime m_dt;

        /// <summary>
        /// Тип изменения
        /// </summary>
        public ChangeType m_ct;

        /// <summary>
        /// Домен объекта, с которым произошло действие.
        /// </summary>
        public string m_domain_target;

        /// <summary>
        /// Пользователь объекта, с которым произошло действие.
        /// </summary>
        public string m_user_target;

        /// <summary>
        /// Сид объекта
        /// </summary>
        private string _sid;

        /// <summary>
        /// Логон ид
        /// </summary>
        private string _logonId;

        /// <summary>
        /// Имя сервера
        /// </summary>
        private string _serverName;

        /// <summary>
        /// Тип объекта, который создается\удаляется.
        /// </summary>
        public string m_object_type;

        public string m_binary;

        /// <summary>
        /// Backing store for EventData; null until the property is first read.
        /// </summary>
        private IDictionary<EventDataKeys, string> eventData;
    }
}
