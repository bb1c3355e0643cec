/*
 * Reads and writes INI-style files in two ways. The key/value methods go through the Win32
 * private-profile functions imported from kernel32. The methods ending in Inf load the whole file
 * as lines, find a "[section]" header by a case-insensitive whole-line match, and rewrite the
 * file. In those methods a section runs from its header up to the next line that both starts with
 * "[" and ends with "]", or to the end of the file, and entries are matched by the prefix
 * startDelimiter + keyname + endDelimiter rather than by parsing key=value. Every writer first
 * calls safe to reset the file's attributes, and line-based writes save the file as UTF-16.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics.Contracts;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;

namespace Ellavan.ADA.Common.Audit
{
    /// <summary>
    /// Ini File Writer for Inf file
    /// </summary>
    public class IniFileWriter
    {
        /// <summary>
        /// Copies a key's value into lpReturnedString and returns the number of characters copied,
        /// without the terminating null; lpDefault is copied when the key is missing.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        protected static extern int GetPrivateProfileString(string lpAppName,
            string lpKeyName, string lpDefault, char[] lpReturnedString,
            uint nSize, string lpFileName);
        /// <summary>
        /// Returns false on failure; a null lpString deletes the key, which DeleteValue relies on.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        protected static extern bool WritePrivateProfileString(string lpAppName,
            string lpKeyName, string lpString, string lpFileName);
        /// <summary>
        /// Fills the buffer with the section's "key=value" lines, each ended by a null, and returns
        /// the character count excluding the final null.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        protected static extern uint GetPrivateProfileSection(string lpAppName,
            char[] lpReturnedString,
            uint nSize, string lpFileName);
        /// <summary>
        /// Used only to put an error code into the trace message and into Win32Exception.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        protected static extern uint GetLastError();
        /// <summary>
        /// Fills the buffer with section names separated by nulls and returns the character count
        /// excluding the final null.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        protected static extern uint GetPrivateProfileSectionNames(char[] lpReturnedString,
            uint nSize, string lpFileName);

        /// <summary>
        /// Sets the file's attributes to Normal, which clears a read-only flag before the caller
        /// writes. A missing directory, drive or file is ignored and left for the caller to handle;
        /// any other exception, such as access denied, propagates.
        /// </summary>
        private static void safe(string filename)
        {
            try
            {
                string sContent = filename;
                File.SetAttributes(sContent, FileAttributes.Normal);
                return;
            }
            catch (DirectoryNotFoundException)
            {
            }
            catch (DriveNotFoundException)
            {
            }
            catch (FileNotFoundException)
            {
            }
        }

        /// <summary>
        /// Write value in INI file in specific section with specific key
        /// </summary>
        /// <param name="filename">INI file name</param>
        /// <param name="section">section name</param>
        /// <param name="name">key name</param>
        /// <param name="value">value</param>
        public static void WriteValue(string filename,
                                      string section,
                                      string name,
                                      string value)
        {
            // Attributes are cleared before the first write attempt.
            safe(filename);

            bool result = false;
            int tryCount = 0;
            // At most ten calls, stopping at the first success; the short-circuit means tryCount
            // is not incremented again once result is true.
            while (result == false && tryCount++ < 10)
            {
                // Yields the rest of the time slice to other ready threads before each attempt.
                Thread.Sleep(0);
                result = WritePrivateProfileString(section, name, value, filename);
            }

            // Reached only when all ten attempts failed; the failure is traced, not thrown, so
            // callers see no error from this method.
            if (result == false)
            {
                Trace.TraceError("IniFileWirter.WriteValue: Unsuccessfull write in file: {0}. Error code: {1}", filename, GetLastError());
            }
        }

        /// <summary>
        /// Read value
        /// </summary>
        /// <param name="filename">INI file name</param>
        /// <param name="section">section name</param>
        /// <param name="keyname">key name</param>
        /// <param name="defaultv">default value</param>
        /// <returns></returns>
        [Obsolete]
        public static string ReadValue(string filename,
                                      string section,
                                      string keyname,
                                      string defaultv)
        {
            // Fixed 512-character buffer; the API truncates longer values to fit.
            char[] value = new char[512];
            string resultValue = defaultv;
            int uiRetVal = 0;
            int uiErrCount = 0;

            // The read repeats while the result still equals defaultv. A missing key, or one whose
            // stored value equals the default, therefore costs all ten reads and returns defaultv.
            while (uiErrCount++ < 10)
            {
                Thread.Sleep(0);
                uiRetVal = GetPrivateProfileString(section, keyname, defaultv, value, (uint)value.Length, filename);
                // uiRetVal excludes the terminating null, so the string holds exactly the value.
                resultValue = new string(value, 0, uiRetVal);
                if (resultValue != defaultv)
                {
                    break;
                }
            }

            return resultValue;
        }
        
        /// <summary>
        /// Read value
        /// </summary>
        /// <param name="fileName">The file name</param>
        /// <param name="section">The section name</param>
        /// <param name="keyName">The key name</param>
        /// <returns>Value in ini file</returns>
        public static string ReadValue(string fileName,
                                      string section,
                                      string keyName)
        {
            char[] value = new char[512];
            // Sentinel default: a result equal to "NotFound" is treated as a missing key, so a key
            // whose stored text is literally that also throws.
            const string d = "NotFound";
            int ret = GetPrivateProfileString(section, keyName, d, value, (uint)value.Length, fileName);
            string result = new string(value, 0, ret);
            if (result == d)
            {
                // A missing key is reported as a Win32Exception built from GetLastError.
                throw new Win32Exception((int)GetLastError());
            }
            return result;
        }
        /// <summary>
        /// sections enumeration
        /// </summary>
        /// <param name="filename">file name</param>

        /// <returns></returns>
        public static string[] EnumSections(string filename)
        {
            System.Collections.ArrayList sections = new System.Collections.ArrayList();
            // 64K-character buffer; the API truncates the name list if it does not fit.
            char[] returnedString = new char[65536];
            uint ret = GetPrivateProfileSectionNames(returnedString, (uint)returnedString.Length, filename);
            string temp = string.Empty;
            // Characters build a name and each null ends one. Because ret excludes only the final
            // null, the last name's own terminator is inside the range. For example, "A\0B\0\0"
            // gives ret 4 and the names A and B.
            for (uint ii = 0; ii < ret; ii++)
            {
                if (returnedString[ii] != '\0')
                {
                    temp += returnedString[ii].ToString();
                }
                else
                {
                    sections.Add(temp);
                    temp = string.Empty;
                }
            }

            // A missing file or one with no sections gives ret 0 and a zero-length array.
            string[] result = new string[sections.Count];
            sections.CopyTo(result);

            return result;
        }

        /// <summary>
        /// values enumeration
        /// </summary>
        /// <param name="filename">file name</param>
        /// <param name="section">section name</param>
        /// <returns></returns>
        public static string[] EnumValues(string filename,
                                          string section)
        {
            System.Collections.ArrayList values = new System.Collections.ArrayList();
            char[] returnedString = new char[65536];
            // The buffer receives the section's lines as "key=value" strings separated by nulls,
            // split with the same loop as EnumSections.
            uint ret = GetPrivateProfileSection(section, returnedString, (uint)returnedString.Length, filename);
            string temp = string.Empty;
            for (uint ii = 0; ii < ret; ii++)
            {
                if (returnedString[ii] != '\0')
                {
                    temp += returnedString[ii].ToString();
                }
                else
                {
                    // Only the text before the first '=' is kept, so the result lists key names,
                    // not values, and a line without '=' is kept whole. For example,
                    // "Size=10\0Mode\0" gives Size and Mode.
                    int Index = temp.IndexOf('=');
                    if (-1 != Index)
                    {
                        temp = temp.Remove(Index);
                    }
                    values.Add(temp);
                    temp = string.Empty;
                }
            }

            string[] result = new string[values.Count];
            values.CopyTo(result);

            return result;
        }

        /// <summary>
        /// values enumeration for inf files
        /// </summary>
        /// <param name="filename">file name</param>
        /// <param name="section">section name</param>
        /// <returns></returns>
        public static string[] EnumValuesInf(string filename,
                                             string section)
        {
            string[] value;
            const string mn = "[";
            const string mx = "]";
            Trace.TraceInformation("IniFileWriter.EnumValuesInf for file \"" + filename);
            // A missing directory or file gives an empty array; other IO errors propagate.
            try
            {
                value = File.ReadAllLines(filename);
            }
            catch (DirectoryNotFoundException)
            {
                return (new string[0]);
            }
            catch (FileNotFoundException)
            {
                return (new string[0]);
            }
            String sectionline = mn + section + mx;

            int iStartToken, iAfterTokenIndex;
            iStartToken = -1;
            int i = 0;
            // The header must equal the section line exactly apart from case, with no trimming.
            // After it is found, the loop stops at the next bracketed line, so i ends at that
            // line's index, or at value.Length when the section is last.
            for (; i < value.Length; i++)
            {
                if (iStartToken == -1)
                {
                    if (string.Compare(value[i], sectionline, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        iStartToken = i;
                    }
                }
                else
                {
                    if (value[i].StartsWith(mn) && value[i].EndsWith(mx))
                    {
                        break;
                    }
                }
            }

            // Section not found: empty array.
            if (iStartToken == -1)
            {
                return new string[0];
            }
            iAfterTokenIndex = i;

            int iLinesToBeCopied = iAfterTokenIndex - iStartToken - 1;
            string[] cpValue = new string[iLinesToBeCopied];
            Array.Copy(value, iStartToken + 1, cpValue, 0, iLinesToBeCopied);
            value = cpValue;

            return value;
        }

        /// <summary>
        /// value writer for inf file
        /// </summary>
        /// <param name="filename">file name</param>
        /// <param name="section">section name</param>
        /// <param name="keyname">key name</param>
        /// <param name="value">value</param>
        /// <param name="startDelimiter">sdt</param>
        /// <param name="endDelimiter">edt</param>
        public static void WriteValueInf(string filename, string section,
                                         string keyname, string value,
                                         string startDelimiter, string endDelimiter)
        {
            string[] content;
            safe(filename);
            // A missing file or directory starts from empty content; the final write creates the
            // file, and throws if the directory is missing.
            try
            {
                content = File.ReadAllLines(filename);
            }
            catch (DirectoryNotFoundException)
            {
                content = new string[0];
            }
            catch (FileNotFoundException)
            {
                content = new string[0];
            }

            const string mn = "[";
            const string mx = "]";
            int i;
            String sectionline = mn + section + mx;
            bool bSectionFound = false;
            bool bNewValue = true;

            // Inside the section, the first line starting with startDelimiter + keyname +
            // endDelimiter is replaced. If the next bracketed header comes first, value is
            // inserted just before it.
            for (i = 0; i < content.Length; i++)
            {
                if (!bSectionFound)
                {
                    if (string.Compare(content[i], sectionline, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        bSectionFound = true;
                    }
                }
                else
                {
                    if (content[i].StartsWith(startDelimiter + keyname + endDelimiter))
                    {
                        // The whole line becomes value, so value must already contain the key and
                        // its delimiters.
                        content[i] = value;
                        bNewValue = false;
                        break;
                    }
                    else if (content[i].StartsWith(mn) && content[i].EndsWith(mx))
                    {
                        string[] newcontent = new string[content.Length + 1];
                        Array.Copy(content, 0, newcontent, 0, i);
                        newcontent[i] = value;
                        Array.Copy(content, i, newcontent, i + 1, content.Length - i);
                        content = newcontent;
                        bNewValue = false;
                        break;
                    }
                }
            }

            // Section absent: the header is appended at the end, and since bNewValue is still true
            // the value follows it.
            if (!bSectionFound)
            {
                string[] newcontent = new string[content.Length + 1];
                Array.Copy(content, 0, newcontent, 0, content.Length);
                newcontent[content.Length] = mn + section + mx;
                content = newcontent;
            }

            // Also reached when the section is the last in the file and holds no matching line;
            // value is appended after its last line.
            if (bNewValue)
            {
                string[] newcontent = new string[content.Length + 1];
                Array.Copy(content, 0, newcontent, 0, content.Length);
                newcontent[content.Length] = value;
                content = newcontent;
            }

            // Rewrites the whole file as UTF-16 with a byte-order mark, whatever encoding it had
            // before.
            File.WriteAllLines(filename, content, Encoding.Unicode);
        }

        /// <summary>
        /// Delete section
        /// </summary>
        /// <param name="filename">file name</param>
        /// <param name="section">section name</param>
        public static void DeleteSection(string filename,
                                         string section)
        {
            safe(filename);

            int i;
            // Unlike the Inf readers, a missing file here throws from ReadAllLines.
            string[] content = File.ReadAllLines(filename);
            int start, end;

            const string mn = "[";
            const string mx = "]";

            String sectionline = mn + section + mx;

            int iStartToken, iAfterTokenIndex;
            iStartToken = -1;
            i = 0;
            // Same header scan as EnumValuesInf: i ends at the next header, or at content.Length
            // when the section is last.
            for (i = 0; i < content.Length; i++)
            {
                if (iStartToken == -1)
                {
                    if (string.Compare(content[i], sectionline, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        iStartToken = i;
                    }
                }
                else
                {
                    if (content[i].StartsWith(mn) && content[i].EndsWith(mx))
                    {
                        break;
                    }
                }
            }

            iAfterTokenIndex = i;
            if (iStartToken != -1)
            {
                start = iStartToken;
                end = iAfterTokenIndex;
                int iLinesToConvert = iAfterTokenIndex - iStartToken;

                string[] cutValue = new string[content.Length - iLinesToConvert];
                int j = 0;
                for (i = 0; i < content.Length; i++)
                {
                    // Keeps lines outside [start, end), so the following section's header
                    // survives.
                    if (i < start || i >= end)
                    {
                        cutValue[j++] = content[i];
                    }
                }

                // The file is rewritten only when the section was found; otherwise it is left
                // untouched.
                File.WriteAllLines(filename, cutValue, Encoding.Unicode);
            }
        }

        /// <summary>
        /// value deletion 
        /// </summary>
        /// <param name="filename">file name</param>
        /// <param name="section">section name</param>
        /// <param name="keyname">key name</param>
        public static void DeleteValue(string filename,
                                       string section,
                                       string keyname)
        {
            safe(filename);
            // The null value makes the API delete the key; the returned bool is not checked.
            WritePrivateProfileString(section, keyname, null, filename);
        }

        /// <summary>
        /// value deletion for inf file
        /// </summary>
        /// <param name="filename">file name</param>
        /// <param name="section">section name</param>
        /// <param name="keyname">key name</param>
        /// <param name="startDelimiter">sdt</param>
        /// <param name="endDelimiter">edt</param>
        public static void DeleteValueInf(string filename, string section,
                                        string keyname, string startDelimiter, string endDelimiter)
        {
            safe(filename);

            string[] content = File.ReadAllLines(filename);
            int i;

            int iClrTokenIndex;

            const string mn = "[";
            const string mx = "]";

            String sectionline = mn + section + mx;

            bool bFound = false;
            iClrTokenIndex = -1;
            // Stops at the next header or at the first matching line in the section, so only that
            // one line is removed and any later duplicate remains.
            for (i = 0; i < content.Length; i++)
            {
                if (!bFound)
                {
                    if (string.Compare(content[i], sectionline, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        bFound = true;
                    }
                }
                else
                {
                    if (content[i].StartsWith(mn) && content[i].EndsWith(mx))
                    {
                        break;
                    }
                    else if (content[i].StartsWith(startDelimiter + keyname + endDelimiter))
                    {
                        iClrTokenIndex = i;
                        break;
                    }
                }
            }

            if (iClrTokenIndex != -1)
            {
                // Copies every line except the matched one into an array one shorter.
                string[] cutValue = new string[content.Length - 1];

                int j = 0;
                for (i = 0; i < content.Length; i++)
                {
                    if (i != iClrTokenIndex)
                    {
                        cutValue[j++] = content[i];
                    }
                }

                // The file is rewritten only when a line was removed.
                File.WriteAllLines(filename, cutValue, Encoding.Unicode);
            }
        }

        /// <summary>
        /// value reader for inf file
        /// </summary>
        /// <param name="filename">file name</param>
        /// <param name="section">section name</param>
        /// <param name="keyname">key name</param>
        /// <param name="startDelimiter">sdt</param>
        /// <param name="endDelimiter">edt</param>
        /// <returns></returns>
        public static string ReadValueInf(string filename,
                                          string section, string keyname,
                                          string startDelimiter, string endDelimiter)
        {
            string[] value;
            // A missing directory or file reads as an empty string, the same result as a missing
            // section or key.
            try
            {
                value = File.ReadAllLines(filename);
            }
            catch (DirectoryNotFoundException)
            {
                return (string.Empty);
            }
            catch (FileNotFoundException)
            {
                return (string.Empty);
            }

            const string mn = "[";
            const string mx = "]";
            int i;
            String sectionline = mn + section + mx;
            bool bSectionFound = false;
            for (i = 0; i < value.Length; i++)
            {
                if (!bSectionFound)
                {
                    if (string.Compare(value[i], sectionline, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        bSectionFound = true;
                    }
                }
                else
                {
                    // The header check runs before the key check, so lines of a following section
                    // are never matched.
                    if (value[i].StartsWith(mn) && value[i].EndsWith(mx))
                    {
                        break;
                    }

                    if (value[i].StartsWith(startDelimiter + keyname + endDelimiter))
                    {
                        // Returns the whole line, delimiters and key included; the caller splits
                        // out the value.
                        return value[i];
                    }
                }
            }

            return string.Empty;
        }
    }
}
