/*
 * Loads a domain controller policy's security template file into memory as named sections of name,
 * delimiter and value entries, lets callers query and edit them, and writes them back. ReadFile
 * first scans for a marker line and checks the line after it as the file's encoding declaration.
 * It then parses the whole file into gpoSectionValues, with strSection_list and strValue_list kept
 * alongside as name indexes. The edit methods find sections case-insensitively through
 * strSection_list and rebuild strValue_list after structural changes. WriteFile needs the target
 * file to exist and the marker section to be present; it writes UTF-16 to a temporary path and
 * then copies that over the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Ellavan.ADA.Common.Properties;
using System.Diagnostics;

namespace Ellavan.ADA.Common {

    /// <summary>
    /// Make one instance per controller and policy, and call ReadFile before any query or edit.
    /// Every lookup goes through strSection_list, which only ReadFile and AddSectionWithValues
    /// fill.
    /// </summary>
    public class PolicyDCTemplateFile {
        // The security-log section of the domain controller policy's security template (GptTmpl.inf) and its
        // keys (EventLogAuditor); DC_HIVE_TEXT is the default read for a missing key, the -5 marker it tests for.
        public const string SECTION_NAME = "Security Log";
        public const string DC_LOG_SEC_MAXSIZE = "MaximumLogSize";
        public const string DC_LOG_SEC_RETENTION = "AuditLogRetentionPeriod";
        public const string DC_LOG_SEC_RETENTION_DAYS = "RetentionDays";
        public const string DC_HIVE_TEXT = "-5";
        /// <summary>
        /// Text of the last failure, exposed through Error. Each public operation resets it to
        /// empty before it starts.
        /// </summary>
        private string str_error;
        private string Str_Domain_Name;
        private string Str_DC_Name;
        private string Str_DC_Policy_ID;
        private string Str_Policy_Display_Name;
        /// <summary>
        /// Path that ReadFile and WriteFile operate on. The constructor builds it from a template,
        /// and DC_Path_To_File can replace it.
        /// </summary>
        private string Str_DC_file_path;
        /// <summary>
        /// Temporary path that WriteFile writes to before copying over Str_DC_file_path. It is only
        /// set by the constructors.
        /// </summary>
        private string Str_DC_file_path_for_saving;
        /// <summary>
        /// Divider between a value's name and its text. Its characters are the split set when
        /// parsing, and it is the delimiter given to values created by SetValue.
        /// </summary>
        private readonly string Str_DIVIDE_VALUE = ResourceStrings.GetString(-1403011743);
        /// <summary>
        /// Format templates for the two paths, loaded in Initialize_Class_Params. The constructors
        /// fill them with the controller name, domain name and policy id, in that order.
        /// </summary>
        private string Str_DC_POLICY_PATH = string.Empty;
        private string Str_DC_POLICY_PATH_FOR_SAVING = string.Empty;
        /// <summary>
        /// Set only after File.Exists confirms the target in ReadFile or WriteFile. Each of those
        /// methods clears it first.
        /// </summary>
        private bool bExists_File;
        private bool bRead_Success;
        private bool bWrite_Success;
        /// <summary>
        /// True only when the constructor received a non-empty domain, controller and policy id,
        /// which means the paths were built.
        /// </summary>
        private bool b_Init_Class;
        /// <summary>
        /// Section header keys in the order they were read or added, with original casing. Lookups
        /// match case-insensitively against this list and then index gpoSectionValues with the
        /// stored key.
        /// </summary>
        private List<string> strSection_list;
        /// <summary>
        /// Flat list of value names across all sections. It can hold duplicates, and it is rebuilt
        /// from gpoSectionValues after sections are set, added or deleted.
        /// </summary>
        private List<string> strValue_list;
        /// <summary>
        /// Sections keyed by the full header line exactly as read, so a key includes its header
        /// markers.
        /// </summary>
        private Dictionary<string, GPOSection> gpoSectionValues;
        /// <summary>
        /// Set by ReadFile to record whether the encoding declaration check passed.
        /// </summary>
        private bool b_Is_Unicode;
        #region GPO Section classes
        /// <summary>
        /// One section: a header name and its entries in file order.
        /// </summary>
        public class GPOSection {
            private string strSection_name;
            private List<GPOSectionValue> gpoValues;
            public GPOSection() {
                gpoValues = new List<GPOSectionValue>();
            }

            public GPOSection(string name)
                : this() {
                strSection_name = name;
            }

            /// <summary>
            /// Returns the first entry whose name equals the given name with an ordinal,
            /// case-sensitive comparison, or null if there is none.
            /// </summary>
            public GPOSectionValue FindGPOValue(string name) {
                return gpoValues.Find((GPOSectionValue gv) => gv.Name.Equals(name));
            }

            /// <summary>
            /// Removes entries with an empty or null name from this section in place. Returns true
            /// only if at least one entry remains, and false on a null list or an exception, which
            /// is traced.
            /// </summary>
            public bool CorrectValues() {
                int index = 0;
                bool bResult = false;
                if (gpoValues != null) {
                    try {
                        // Walks from the end so that removing an item does not shift items not yet
                        // visited. For example, with three entries where index 1 is unnamed, index
                        // 2 is kept, index 1 is removed, then index 0 is checked.
                        index = gpoValues.Count - 1;
                        while (index >= 0) {
                            if (string.IsNullOrEmpty(gpoValues[index].Name)) {
                                gpoValues.RemoveAt(index);
                            }
                            index--;
                        }

                        if (gpoValues.Count > 0)
                            bResult = true;
                    } catch (Exception ex) {
                        Trace.TraceWarning(ResourceStrings.GetString(-1403097156), new object[] { ex.ToString() });
                    }
                }
                return bResult;
            }

            #region GPOSection Properties
            public string Name {
                get { return strSection_name; }
                set { strSection_name = value; }
            }

            public List<GPOSectionValue> Values {
                get { return gpoValues; }
                set { gpoValues = value; }
            }
            #endregion //GPOSection Properties
        } //End of GPOSection

        /// <summary>
        /// One line of a section. Delimeter and Value are empty when the line had no divider
        /// character.
        /// </summary>
        public class GPOSectionValue {

            private string Str_name;
            private string Str_value;
            private string Str_delimeter;
            private string Str_OriginalLine;
            public GPOSectionValue() {
                Str_name = string.Empty;
                Str_value = string.Empty;
                Str_delimeter = string.Empty;
                Str_OriginalLine = string.Empty;
            }

            /// <summary>
            /// Copies only the three parts; OriginalString is not assigned here.
            /// </summary>
            public GPOSectionValue(string name, string delimeter, string value) {
                Str_name = name;
                Str_delimeter = delimeter;
                Str_value = value;
            }

            /// <summary>
            /// Joins name, delimiter and value through a resource format string. Trim then removes
            /// any whitespace left at either end, for example when the delimiter and value are
            /// empty.
            /// </summary>
            public string GetFileString() {
                string Str_return = string.Format(ResourceStrings.GetString(-1403097238), this.Str_name, this.Str_delimeter, this.Str_value).Trim();
                return Str_return;
            }

            #region GPOSectionValue property
            public string Name {
                get { return Str_name; }
                set { Str_name = value; }
            }

            public string Value {
                get { return Str_value; }
                set { Str_value = value; }
            }

            public string Delimeter {
                get { return Str_delimeter; }
                set { Str_delimeter = value; }
            }

            public string OriginalString {
                get { return Str_OriginalLine; }
                set { Str_OriginalLine = value; }
            }
            #endregion

        } //End of class GPOSectionValue
        #endregion //GPO Section classes
        #region Constructors & Params & Mehods

        #region Constructors & Params
        //Constructors
        public PolicyDCTemplateFile(string domain_name, string dc_name, string policy_id, string policy_display_name) {
            // Must run first, because it loads the path templates that the format calls below
            // depend on.
            Initialize_Class_Params();

            // If a required part is missing, the given identifiers are still kept, but both paths
            // stay empty. Is_Init_Class then reports false, and ReadFile reports a missing file.
            if (string.IsNullOrEmpty(domain_name) || string.IsNullOrEmpty(dc_name) || string.IsNullOrEmpty(policy_id)) {
                b_Init_Class = false;

                Str_Policy_Display_Name = policy_display_name;
                Str_DC_Policy_ID = policy_id;
                Str_DC_Name = dc_name;
                Str_Domain_Name = domain_name;
                return;
            }

            // The template receives the controller name as argument 0, the domain as argument 1
            // and the policy id as argument 2.
            Str_DC_file_path = string.Format(Str_DC_POLICY_PATH, dc_name, domain_name, policy_id);
            Str_DC_file_path_for_saving = string.Format(Str_DC_POLICY_PATH_FOR_SAVING, dc_name, domain_name, policy_id);
            Str_DC_Name = dc_name;
            Str_DC_Policy_ID = policy_id;
            Str_Policy_Display_Name = policy_display_name;
            Str_Domain_Name = domain_name;
            b_Init_Class = true;
        } //End of constructor

        /// <summary>
        /// Same as the four-argument constructor, except the display name comes from resources. On
        /// missing input, every identifier stays empty.
        /// </summary>
        public PolicyDCTemplateFile(string domain_name, string dc_name, string policy_id) {
            Initialize_Class_Params();

            if (string.IsNullOrEmpty(domain_name) || string.IsNullOrEmpty(dc_name) || string.IsNullOrEmpty(policy_id)) {
                b_Init_Class = false;
                return;
            }

            Str_DC_file_path = string.Format(Str_DC_POLICY_PATH, dc_name, domain_name, policy_id);
            Str_DC_file_path_for_saving = string.Format(Str_DC_POLICY_PATH_FOR_SAVING, dc_name, domain_name, policy_id);
            Str_DC_Name = dc_name;
            Str_DC_Policy_ID = policy_id;
            Str_Policy_Display_Name = ResourceStrings.GetString(-1403097224);
            Str_Domain_Name = domain_name;
            b_Init_Class = true;
        } //End of main constructor

        //Update params
        private void Initialize_Class_Params() {
            // Returns every field to its empty state and creates fresh collections, so the
            // constructors start from known values.
            str_error = string.Empty;
            Str_Domain_Name = string.Empty;
            Str_DC_Name = string.Empty;
            Str_DC_Policy_ID = string.Empty;
            Str_Policy_Display_Name = string.Empty;
            Str_DC_file_path = string.Empty;
            Str_DC_file_path_for_saving = string.Empty;
            Str_DC_POLICY_PATH = ResourceStrings.GetString(-1403097328);
            Str_DC_POLICY_PATH_FOR_SAVING = ResourceStrings.GetString(-1403098883);
            bExists_File = false;
            bRead_Success = false;
            bWrite_Success = false;
            b_Init_Class = false;
            b_Is_Unicode = false;
            strSection_list = new List<string>();
            strValue_list = new List<string>();
            gpoSectionValues = new Dictionary<string, GPOSection>();
        } //End of function
        #endregion

        #region Methods
        /// <summary>
        /// Reads the declared file into structured dictionary with values.
        /// </summary>
        public void ReadFile() {
            // Fills the in-memory model from the file in two passes over the same file. The first
            // pass checks the encoding declaration and the second parses sections. Every failure
            // path sets Error and throws, so Read_Success is true only after a complete parse.
            FileInfo file_policy_template = null;

            str_error = string.Empty;
            bRead_Success = false;
            bExists_File = false;
            // Clears earlier results so that reading again replaces the model instead of adding to
            // it.
            gpoSectionValues.Clear();
            strValue_list.Clear();
            strSection_list.Clear();
            Trace.TraceInformation(ResourceStrings.GetString(-1403099066), new object[] { Str_DC_file_path });
            // An empty path means construction failed. This is the only failure path here that
            // returns without throwing.
            if (string.IsNullOrEmpty(Str_DC_file_path)) {
                Str_DC_file_path = string.Empty;
                bRead_Success = false;
                bExists_File = false;
                str_error = string.Format(Properties.Resources.OpenPolicyFileError, Str_Policy_Display_Name, Properties.Resources.FileNotFoundError);
                return;
            }

            if (File.Exists(Str_DC_file_path)) {
                try {
                    bExists_File = true;
                    //Creates a reader
                    file_policy_template = new FileInfo(Str_DC_file_path);
                    // First pass: read until a line equals the marker string, ignoring case. Only
                    // the line right after it decides the format, and the loop stops at the first
                    // marker.
                    StreamReader stream_policy_file = file_policy_template.OpenText();
                    string unicode_encoding = ResourceStrings.GetString(-1403099055);
                    string value = string.Empty;
                    bool b_check_gpo_format = false;
                    while (!stream_policy_file.EndOfStream) {
                        string strIniLine = stream_policy_file.ReadLine().Trim();
                        if (strIniLine.ToLower() == unicode_encoding.ToLower()) {
                            b_check_gpo_format = true;
                            // The declaration line has one resource string removed and must start
                            // with a given prefix. After lowercasing and removing another string,
                            // it must equal the expected value for the flag to stay true; every
                            // other outcome clears the flag.
                            value = stream_policy_file.ReadLine().Trim();
                            value = value.Replace(ResourceStrings.GetString(-1403017152), string.Empty);
                            if (value.StartsWith(ResourceStrings.GetString(-1403099039), StringComparison.CurrentCultureIgnoreCase)) {
                                value = value.ToLower().Replace(ResourceStrings.GetString(-1403099024), string.Empty);
                                if (value == ResourceStrings.GetString(-1403099133)) {
                                    break;
                                }
                                b_check_gpo_format = false;
                                break;
                            }
                            b_check_gpo_format = false;
                            break;
                        }
                    }
                    // The reader is closed and reopened so that the second pass starts at the top.
                    // As a result, the marker line is parsed as an ordinary section header along
                    // with the rest.
                    stream_policy_file.Close();
                    //Creates a reader
                    stream_policy_file = file_policy_template.OpenText();
                    if (b_check_gpo_format) {
                        b_Is_Unicode = true;
                        string strLastSectionName = string.Empty;
                        while (!stream_policy_file.EndOfStream) {
                            string strIniLine = stream_policy_file.ReadLine().Trim();
                            // Blank lines are skipped and never become entries.
                            if (!string.IsNullOrEmpty(strIniLine)) {
                                // A line that starts and ends with the header markers opens a
                                // section. A repeated header reuses the existing section, so
                                // entries from both occurrences are merged under the first key.
                                if (strIniLine.StartsWith(ResourceStrings.GetString(-1403001622)) && strIniLine.EndsWith(ResourceStrings.GetString(-1403014022))) {
                                    strLastSectionName = strIniLine;
                                    if (!gpoSectionValues.ContainsKey(strLastSectionName)) {
                                        gpoSectionValues.Add(strLastSectionName, new GPOSection(strLastSectionName));
                                        strSection_list.Add(strLastSectionName);
                                    }
                                } else if (!string.IsNullOrEmpty(strLastSectionName)) {
                                    if (!gpoSectionValues.ContainsKey(strLastSectionName)) {
                                        gpoSectionValues.Add(strLastSectionName, new GPOSection(strLastSectionName));
                                        strSection_list.Add(strLastSectionName);
                                    }

                                    // Split stops at the first divider character, so the value
                                    // keeps any later divider characters; leading divider
                                    // characters left from a multi-character divider are trimmed.
                                    string[] value_pair = strIniLine.Split(Str_DIVIDE_VALUE.ToCharArray(), 2);
                                    for (int count = 0; count < value_pair.Length; count++) {
                                        value_pair[count] = value_pair[count].Trim();
                                    }

                                    // A line with a divider becomes a name and value pair. The
                                    // value is stripped of leading divider characters and
                                    // whitespace, and the name is also added to strValue_list,
                                    // even if it is already there.
                                    if (value_pair.Length > 1) {
                                        gpoSectionValues[strLastSectionName].Values.Add(new GPOSectionValue(value_pair[0], Str_DIVIDE_VALUE, value_pair[1].TrimStart(Str_DIVIDE_VALUE.ToCharArray()).Trim()));
                                        strValue_list.Add(value_pair[0]);
                                    } else {
                                        // A line with no divider is kept as a name with an empty
                                        // delimiter and value, so WriteFile can emit it again.
                                        gpoSectionValues[strLastSectionName].Values.Add(new GPOSectionValue(value_pair[0], string.Empty, string.Empty));
                                        strValue_list.Add(value_pair[0]);
                                    }
                                }
                            }
                        }
                        bRead_Success = true;
                        stream_policy_file.Close();
                    } else {
                        bRead_Success = false;
                        b_Is_Unicode = false;
                        str_error = string.Format(Properties.Resources.NoUnicodeFile, Str_DC_file_path);
                        // This throw happens inside the try, so the general catch below turns it
                        // into an exception whose message is wrapped in the open-error format.
                        throw new Exception(str_error);
                    }
                } catch (FileNotFoundException e) {
                    Trace.TraceError(ResourceStrings.GetString(-1403099111), new object[] { e.ToString() });
                    str_error = string.Format(Properties.Resources.OpenPolicyFileError, Str_DC_file_path, Properties.Resources.FileNotFoundError);
                    throw;
                } catch (UnauthorizedAccessException e) {
                    Trace.TraceError(ResourceStrings.GetString(-1403098673), new object[] { e.ToString() });
                    str_error = string.Format(Properties.Resources.OpenPolicyFileError, Str_DC_file_path, Properties.Resources.AccessDeniedError);
                    throw;
                } catch (InvalidOperationException e) {
                    Trace.TraceError(ResourceStrings.GetString(-1403098625), new object[] { e.ToString() });
                    str_error = string.Format(Properties.Resources.OpenPolicyFileError, Str_DC_file_path, Properties.Resources.FileNotFoundError);
                    throw;
                } catch (Exception e) {
                    Trace.TraceError(ResourceStrings.GetString(-1403051815), new object[] { e.ToString() });
                    str_error = string.Format(Properties.Resources.OpenPolicyFileError, Str_DC_file_path, e.Message);
                    throw new Exception(str_error);
                }
            } else {
                // The file was not seen, so File.GetAccessControl is called to learn why, and the
                // resulting exception type selects the reason text.
                bRead_Success = false;
                bExists_File = false;

                string strFormat = Properties.Resources.OpenPolicyFileError;
                try {
                    File.GetAccessControl(Str_DC_file_path);
                } catch (FileNotFoundException ex) {
                    Trace.TraceError(ResourceStrings.GetString(-1403099111), new object[] { ex.ToString() });
                    str_error = string.Format(strFormat, Str_DC_file_path, Properties.Resources.FileNotFoundError);
                    Trace.TraceError(str_error);
                    throw;
                } catch (UnauthorizedAccessException ex) {
                    Trace.TraceError(ResourceStrings.GetString(-1403098673), new object[] { ex.ToString() });
                    str_error = string.Format(strFormat, Str_DC_file_path, Properties.Resources.AccessDeniedError);
                    Trace.TraceError(str_error);
                    throw;
                } catch (InvalidOperationException ex) {
                    Trace.TraceError(ResourceStrings.GetString(-1403098625), new object[] { ex.ToString() });
                    str_error = string.Format(strFormat, Str_DC_file_path, Properties.Resources.FileNotFoundError);
                    Trace.TraceError(str_error);
                    throw;
                } catch (Exception ex) {
                    Trace.TraceError(ResourceStrings.GetString(-1403051815), new object[] { ex.ToString() });
                    str_error = string.Format(strFormat, Str_DC_file_path, ex.Message);
                    Trace.TraceError(str_error);
                }

                // Every path through this branch ends in an exception. If GetAccessControl
                // succeeds, the message is whatever Error holds at this point.
                throw new Exception(str_error);

            }
        } //End of function ReadFile

        /// <summary>
        /// Writes the params to file.
        /// </summary>
        public void WriteFile() {
            // Saves the in-memory model and reports the outcome only through Write_Success and
            // Error; failures here return instead of throwing. The target file must already exist.
            str_error = string.Empty;
            bWrite_Success = false;
            bExists_File = false;
            // With no sections loaded there is nothing to save, so the method fails without
            // setting Error.
            if (gpoSectionValues == null) {
                bWrite_Success = false;
                return;
            }

            if (gpoSectionValues.Count == 0) {
                bWrite_Success = false;
                return;
            }

            if (string.IsNullOrEmpty(Str_DC_file_path)) {
                Str_DC_file_path = string.Empty;
            }

            if (File.Exists(Str_DC_file_path)) {
                bExists_File = true;
                string str_line;
                StringBuilder str_output_file = new StringBuilder();
                // Any leftover temporary file is removed before the new content is written to that
                // path.
                FileInfo file_info_tmp = new FileInfo(Str_DC_file_path_for_saving);
                if (file_info_tmp.Exists) {
                    file_info_tmp.Delete();
                }

                //For unicode conversion
                bool b_unicode_delimeter = false;
                string str_unicode_string = ResourceStrings.GetString(-1403099055);
                // Looks for the section whose key equals the marker string, ignoring case. Its
                // first entry must have the expected name and value; otherwise Error is set and
                // nothing is written.
                foreach (string section_name in gpoSectionValues.Keys) {
                    if (string.Compare(section_name, str_unicode_string, true) == 0) {
                        // Only the first entry is examined, because both outcomes leave the loop,
                        // by break or by return.
                        foreach (GPOSectionValue gpo_value in gpoSectionValues[section_name].Values) {
                            if (string.Compare(gpo_value.Name, ResourceStrings.GetString(-1403098735), true) == 0) {
                                if (string.Compare(gpo_value.Value, ResourceStrings.GetString(-1403099133), true) == 0) {
                                    //Unicode sign
                                    b_unicode_delimeter = true;
                                    break;
                                } else {
                                    bWrite_Success = false;
                                    str_error = string.Format(ResourceStrings.GetString(-1403098717));
                                    return;
                                }
                            } else {
                                bWrite_Success = false;
                                str_error = string.Format(ResourceStrings.GetString(-1403098717));
                                return;
                            }
                        }
                        break;
                    }
                }

                // Output order is the marker section first, then every other section in dictionary
                // enumeration order.
                if (b_unicode_delimeter) {
                    GPOSection gpo_unicode = GetSectionValues(str_unicode_string);
                    //Custom unicode MARK!!!
                    str_output_file.Append(str_unicode_string + ResourceStrings.GetString(-1403074489));
                    foreach (GPOSectionValue gpo_value in gpo_unicode.Values) {
                        if (!string.IsNullOrEmpty(gpo_value.Name)) {
                            str_output_file.Append(gpo_value.GetFileString());
                            str_output_file.Append(Environment.NewLine);
                        }
                    }

                    //Inner strucute with Sections headers
                    foreach (string section_key in gpoSectionValues.Keys) {
                        if (string.Compare(section_key, str_unicode_string, true) != 0) {
                            str_line = section_key + Environment.NewLine;

                            string section_value_for_comparing = section_key + Environment.NewLine;
                            foreach (GPOSectionValue gpo_value in gpoSectionValues[section_key].Values) {
                                if (!string.IsNullOrEmpty(gpo_value.Name)) {
                                    str_line = str_line + gpo_value.GetFileString();
                                    str_line = str_line + Environment.NewLine;
                                }
                            }

                            // A section is dropped when nothing was added after its header. For
                            // example, a section whose only entry has an empty name yields just
                            // the header plus a newline, which equals the comparison string, so it
                            // is not written.
                            if (string.Compare(section_value_for_comparing, str_line, true) != 0) {
                                str_output_file.Append(str_line);
                            }
                        }
                    }
                    //Streaming file
                    StreamWriter stream_policy_file = new StreamWriter(Str_DC_file_path_for_saving, false, Encoding.Unicode);
                    stream_policy_file.Write(str_output_file);
                    stream_policy_file.Close();
                    file_info_tmp.CopyTo(Str_DC_file_path, true);
                    file_info_tmp.Delete();

                    bWrite_Success = true;
                    return;
                } else {
                    bWrite_Success = false;
                    str_error = string.Format(ResourceStrings.GetString(-1403098717));
                    return;
                }

            } else {
                // A missing target is reported with a resource prefix followed by the path.
                bWrite_Success = false;
                bExists_File = false;
                str_error = ResourceStrings.GetString(-1403098759) + Str_DC_file_path;
                return;
            }
        } //End of function WriteFile

        /// <summary>
        /// Returns a section values
        /// </summary>
        /// <param name="section_name"></param>
        /// <returns>Return GPO Section object with values</returns>
        public GPOSection GetSectionValues(string section_name) {
            // Returns the stored section object itself, not a copy, so changes made by the caller
            // change the model directly. Returns null for empty input or when no section matches.
            str_error = string.Empty;
            if (!string.IsNullOrEmpty(section_name)) {
                // The name is wrapped in the header markers only when it has neither the start nor
                // the end marker. A name that already has one of them is used as it is.
                if (!section_name.StartsWith(ResourceStrings.GetString(-1403001622)))
                    if (!section_name.EndsWith(ResourceStrings.GetString(-1403014022)))
                        section_name = ResourceStrings.GetString(-1403001622) + section_name + ResourceStrings.GetString(-1403014022);

                //Let's look for this section!!!
                string section_key = string.Empty;
                // Matching lowercases both sides, so a request with any casing finds the key as it
                // was read.
                foreach (string section_part in strSection_list) {
                    if (section_part.ToLower() == section_name.ToLower()) {
                        section_key = section_part;
                        break;
                    }
                }

                if (!string.IsNullOrEmpty(section_key)) {
                    if (strSection_list.Contains(section_key)) {
                        return gpoSectionValues[section_key];
                    } else {
                        return null;
                    }
                } else {
                    return null;
                }

            } else {
                return null;
            }
        } //End of GetSectionValues()

        /// <summary>
        /// Sets the section values for section name
        /// </summary>
        /// <param name="section_name"></param>
        /// <param name="gpoSection"></param>
        /// <returns></returns>
        public bool SetSectionValues(string section_name, GPOSection gpoSection) {
            // Replaces an existing section with a copy of the given entries, and never creates a
            // section. Unnamed entries are left out of the copy, and the stored key keeps its
            // original casing.
            this.str_error = string.Empty;
            try {
                if (string.IsNullOrEmpty(section_name) || gpoSection == null) {
                    return false;
                }

                // A section with no entries is refused before any lookup, so a section cannot be
                // emptied through this method.
                if (gpoSection.Values.Count > 0) {


                    if (!section_name.StartsWith(ResourceStrings.GetString(-1403001622)) && !section_name.EndsWith(ResourceStrings.GetString(-1403014022)))
                        section_name = ResourceStrings.GetString(-1403001622) + section_name + ResourceStrings.GetString(-1403014022);

                    string section_key = string.Empty;
                    //Search such section!!!
                    foreach (string section_name_in in strSection_list) {
                        if (section_name_in.ToLower() == section_name.ToLower()) {
                            section_key = section_name_in;
                            break;
                        }
                    }

                    if (!string.IsNullOrEmpty(section_key)) {
                        //Loading values
                        GPOSection gpo_section = new GPOSection(section_key);
                        foreach (GPOSectionValue gpo_section_value in gpoSection.Values) {
                            if (!string.IsNullOrEmpty(gpo_section_value.Name)) {
                                gpo_section.Values.Add(new GPOSectionValue(gpo_section_value.Name, gpo_section_value.Delimeter, gpo_section_value.Value));
                            }
                        }
                        // If every entry was unnamed, nothing is stored, the old section stays,
                        // and the method returns false.
                        if (gpo_section.Values.Count > 0) {
                            //Sets new value
                            gpoSectionValues[section_key] = gpo_section;
                            //Update names
                        } else {
                            return false;
                        }


                        // Collects every value name from all sections, including duplicates, so
                        // strValue_list matches the model again.
                        List<string> new_value_names = new List<string>();
                        foreach (GPOSection gpo_section_element in gpoSectionValues.Values) {
                            foreach (GPOSectionValue gpo_value in gpo_section_element.Values) {
                                new_value_names.Add(gpo_value.Name);
                            }
                        }
                        strValue_list.Clear();
                        strValue_list.AddRange(new_value_names);

                        return true;
                    } else {
                        return false;
                    }
                } else {
                    return false;
                }
            } catch (Exception ex) {
                this.str_error = ResourceStrings.GetString(-1403098860) + ex.Message;
                return false;
            }
        } //End of function SetSectionValues

        /// <summary>
        /// Adds new section with values
        /// </summary>
        /// <param name="section_name"></param>
        /// <param name="gpoSection"></param>
        /// <returns></returns>
        public bool AddSectionWithValues(string section_name, GPOSection gpoSection) {
            // Adds a new section only when no existing section matches its name
            // case-insensitively. The caller's object is stored itself, not a copy.
            str_error = string.Empty;

            if (string.IsNullOrEmpty(section_name)) {
                return false;
            }

            if (gpoSection == null) {
                return false;
            }

            if (gpoSection.Values.Count == 0) {
                return false;
            }

            // CorrectValues changes the caller's section in place, dropping unnamed entries. The
            // call fails if none are left.
            if (!gpoSection.CorrectValues()) {
                return false;
            }

            if (!section_name.StartsWith(ResourceStrings.GetString(-1403001622)) && !section_name.EndsWith(ResourceStrings.GetString(-1403014022))) {
                section_name = ResourceStrings.GetString(-1403001622) + section_name + ResourceStrings.GetString(-1403014022);
            }

            string section_key = string.Empty;
            //Search such section!!!
            foreach (string section_name_in in strSection_list) {
                if (section_name_in.ToLower() == section_name.ToLower()) {
                    section_key = section_name_in;
                    break;
                }
            }

            if (!string.IsNullOrEmpty(section_key)) {
                //if there is such section - exit
                return false;
            }

            //Adding section
            gpoSectionValues.Add(section_name, gpoSection);
            strSection_list.Add(section_name);
            //Update names
            List<string> new_value_names = new List<string>();
            foreach (GPOSection gpo_section in gpoSectionValues.Values) {
                foreach (GPOSectionValue gpo_value in gpo_section.Values) {
                    new_value_names.Add(gpo_value.Name);
                }
            }
            strValue_list.Clear();
            strValue_list.AddRange(new_value_names);

            return true;
        } //End of function AddSectionWithValues()

        /// <summary>
        /// Deletes a value from section by its name.
        /// </summary>
        /// <param name="section_name"> Section name</param>
        /// <param name="value_name"> Name of value to delete</param>
        /// <returns></returns>
        public bool DeleteSectionValue(string section_name, string value_name) {
            // Removes the first entry whose name matches exactly, with case, from a section found
            // case-insensitively.
            str_error = string.Empty;

            if (string.IsNullOrEmpty(section_name) || string.IsNullOrEmpty(value_name)) {
                return false;
            }

            if (!section_name.StartsWith(ResourceStrings.GetString(-1403001622)) && !section_name.EndsWith(ResourceStrings.GetString(-1403014022)))
                section_name = ResourceStrings.GetString(-1403001622) + section_name + ResourceStrings.GetString(-1403014022);

            string section_key = string.Empty;
            //Search such section!!!
            foreach (string section_name_in in strSection_list) {
                if (section_name_in.ToLower() == section_name.ToLower()) {
                    section_key = section_name_in;
                    break;
                }
            }

            if (!string.IsNullOrEmpty(section_key)) {
                if (strSection_list.Contains(section_key)) {
                    GPOSection gpo_to_save = GetSectionValues(section_key);

                    // gpo_to_save is the live stored section, so the removal below takes effect at
                    // once.
                    GPOSectionValue gpo_to_delete = gpo_to_save.FindGPOValue(value_name);
                    if (gpo_to_delete != null) {
                        gpo_to_save.Values.Remove(gpo_to_delete);
                        // This removes only the first occurrence of the name in strValue_list,
                        // even if the same name appears in other sections.
                        strValue_list.Remove(value_name);

                        // The result is ignored. If the last entry was removed, SetSectionValues
                        // returns false, but the live section has already been emptied, so the
                        // section remains with no entries and this method still returns true.
                        SetSectionValues(section_key, gpo_to_save);
                        return true;
                    } else {
                        return false;
                    }
                } else {
                    return false;
                }
            } else {
                return false;
            }
        } //End of function DeleteSectionValue

        /// <summary>
        /// Deletes a section in file by section name.
        /// </summary>
        /// <param name="section_name"> Section name</param>
        /// <returns></returns>
        public bool DeleteSection(string section_name) {
            // Removes a section found case-insensitively from both the dictionary and
            // strSection_list, then rebuilds the value names from the sections that remain.
            this.str_error = string.Empty;

            if (string.IsNullOrEmpty(section_name)) {
                return false;
            }

            if (!section_name.StartsWith(ResourceStrings.GetString(-1403001622)) && !section_name.EndsWith(ResourceStrings.GetString(-1403014022)))
                section_name = ResourceStrings.GetString(-1403001622) + section_name + ResourceStrings.GetString(-1403014022);

            string section_key = string.Empty;
            //Search such section!!!
            foreach (string section_name_in in strSection_list) {
                if (section_name_in.ToLower() == section_name.ToLower()) {
                    section_key = section_name_in;
                    break;
                }
            }

            if (!string.IsNullOrEmpty(section_key)) {
                if (strSection_list.Contains(section_key)) {
                    // The dictionary check allows strSection_list to be cleaned up even when the
                    // key is absent from a dictionary replaced through Sections.
                    if (gpoSectionValues.ContainsKey(section_key)) {
                        gpoSectionValues.Remove(section_key);
                        List<string> new_value_names = new List<string>();
                        foreach (GPOSection gpo_section in gpoSectionValues.Values) {
                            foreach (GPOSectionValue gpo_value in gpo_section.Values) {
                                new_value_names.Add(gpo_value.Name);
                            }
                        }
                        strValue_list.Clear();
                        strValue_list.AddRange(new_value_names);
                    }
                    strSection_list.Remove(section_key);
                    return true;
                } else {
                    return false;
                }
            } else {
                return false;
            }
        } //End of function DeleteSection

        /// <summary>
        /// Returns value from section by section name and value name
        /// </summary>
        /// <param name="section_name"></param>
        /// <param name="value_name"></param>
        /// <returns></returns>
        public string GetValue(string section_name, string value_name, string default_value) {
            // Looks up a value: the section name is matched without case and the value name with
            // case. Returns default_value when either is not found.
            str_error = string.Empty;

            if (!section_name.StartsWith(ResourceStrings.GetString(-1403001622)))
                if (!section_name.EndsWith(ResourceStrings.GetString(-1403014022)))
                    section_name = ResourceStrings.GetString(-1403001622) + section_name + ResourceStrings.GetString(-1403014022);

            //Let's look for this section!!!
            string section_key = string.Empty;
            foreach (string section_name_in in strSection_list) {
                if (section_name_in.ToLower() == section_name.ToLower()) {
                    section_key = section_name_in;
                    break;
                }
            }

            if (!string.IsNullOrEmpty(section_key)) {
                if (strSection_list.Contains(section_key)) {
                    GPOSection gpo_found = GetSectionValues(section_key);
                    GPOSectionValue gpo_found_value = gpo_found.FindGPOValue(value_name);
                    if (gpo_found_value != null) {
                        return gpo_found_value.Value;
                    } else {
                        return default_value;
                    }
                } else {
                    return default_value;
                }

            } else {
                return default_value;
            }

        } //End of GetValue()

        /// <summary>
        /// Sets the value for section by section name and value name
        /// </summary>
        /// <param name="section_name">If such doesn't exists - the section will be created. </param>
        /// <param name="value_name">If such doesn't exists - the value will be created.</param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetValue(string section_name, string value_name, string value) {
            // Updates or creates a value and its section as needed, and returns false only when a
            // step refuses. An empty value_name is rejected with Error set.
            str_error = string.Empty;

            if (string.IsNullOrEmpty(value_name)) {
                str_error = ResourceStrings.GetString(-1403098846);
                return false;
            }

            if (!section_name.StartsWith(ResourceStrings.GetString(-1403001622)) && !section_name.EndsWith(ResourceStrings.GetString(-1403014022)))
                section_name = ResourceStrings.GetString(-1403001622) + section_name + ResourceStrings.GetString(-1403014022);

            string section_key = string.Empty;
            //Search such section!!!
            foreach (string section_name_in in strSection_list) {
                if (section_name_in.ToLower() == section_name.ToLower()) {
                    section_key = section_name_in;
                    break;
                }
            }

            if (!string.IsNullOrEmpty(section_key)) {
                if (strSection_list.Contains(section_key)) {
                    GPOSection gpo_to_save = GetSectionValues(section_key);

                    if (gpo_to_save != null) {
                        // An existing entry is changed in place on the live section, and
                        // SetSectionValues then stores a copy of the whole section.
                        GPOSectionValue gpo_existed_valu = gpo_to_save.FindGPOValue(value_name);
                        if (gpo_existed_valu != null) {
                            gpo_existed_valu.Value = value;

                            return SetSectionValues(section_key, gpo_to_save);
                        } else {
                            // A new entry is appended using the standard divider. SetSectionValues
                            // finds the section again through its case-insensitive match.
                            gpo_to_save.Values.Add(new GPOSectionValue(value_name, Str_DIVIDE_VALUE, value));
                            return SetSectionValues(section_name, gpo_to_save);
                        }

                    } else
                        return false;
                } else {
                    //Section doesn't exist!!!

                    GPOSection gpo_to_save = new GPOSection(section_name);
                    gpo_to_save.Values.Add(new GPOSectionValue(value_name, Str_DIVIDE_VALUE, value));
                    return AddSectionWithValues(section_name, gpo_to_save);
                }
            } else {
                // No matching section exists, so a new one holding this single value is added
                // under the wrapped name.
                GPOSection gpo_to_save = new GPOSection(section_name);
                gpo_to_save.Values.Add(new GPOSectionValue(value_name, Str_DIVIDE_VALUE, value));

                return AddSectionWithValues(section_name, gpo_to_save);
            }

        } //End of function SetValue

        #endregion //Methods
        #endregion // Constructors & Params & Mehods
        #region Properties

        #region Class properties (readDable/writable)

        /// <summary>
        /// Reflects the last ReadFile: true only after the encoding declaration check passed.
        /// </summary>
        public bool Is_Unicode {
            get { return b_Is_Unicode; }
        }

        public bool Is_Init_Class {
            get { return b_Init_Class; }
        }

        /// <summary>
        /// Changing this affects where ReadFile reads and WriteFile copies to. The temporary save
        /// path still comes from the constructor.
        /// </summary>
        public string DC_Path_To_File {
            get { return Str_DC_file_path; }
            set { Str_DC_file_path = value; }
        }
        public string DC_Policy_ID {
            get { return Str_DC_Policy_ID; }
            set { Str_DC_Policy_ID = value; }
        }

        public string Policy_Display_Name {
            get { return Str_Policy_Display_Name; }
            set { Str_Policy_Display_Name = value; }
        }

        public string DC_Name {
            get { return Str_DC_Name; }
            set { Str_DC_Name = value; }
        }

        public string Domain_Name {
            get { return Str_Domain_Name; }
            set { Str_Domain_Name = value; }
        }

        #endregion //Class properties (readDable/writable)

        #region Read only proparties
        /// <summary>
        /// These report the outcome of the last ReadFile or WriteFile call and are reset when each
        /// call starts.
        /// </summary>
        public bool Write_Success {
            get { return bWrite_Success; }
        }

        public bool Read_Success {
            get { return bRead_Success; }
        }

        public bool Exists_File {
            get { return bExists_File; }
        }

        public string Error {
            get { return str_error; }
        }

        /// <summary>
        /// Replacing the dictionary does not update strSection_list. Lookups still go through the
        /// old list of keys, so new keys cannot be found by name.
        /// </summary>
        public Dictionary<string, GPOSection> Sections {
            get { return gpoSectionValues; }
            set { gpoSectionValues = value; }
        }

        /// <summary>
        /// Both return fresh arrays, so changing them does not affect the model.
        /// </summary>
        public string[] Get_All_Section_Names {
            get { return strSection_list.ToArray(); }
        }

        public string[] Get_All_Value_Names {
            get { return strValue_list.ToArray(); }
        }
        #endregion //Read only proparties

        #endregion // Properties
    }
}
