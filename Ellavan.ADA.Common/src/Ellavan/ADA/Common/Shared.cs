/*
 * Holds small shared helpers: a date/time formatter, a routine that strips a fixed set of HTML
 * markers, and a settings lookup with a default that also drives a trace switch. SimpleRegTool
 * tests whether a registry subkey can be opened for reading, optionally in the 64-bit view.
 * Singleton<T> hands out one instance built through T's non-public parameterless constructor.
 */
using System.Collections;
using Ellavan.Common.Database;
using System;
using System.Collections.Generic;
using System.DirectoryServices;  
using System.DirectoryServices.Protocols; 
using System.Resources;
using System.Reflection;
using System.Security.Principal;
using Ellavan.ADA.Common.Errors; 
using Ellavan.ADA.Common.EllavanLists;
using Common.AuditDatabase;
using Ellavan.Common.Logs;
using Ellavan.Auditing.Services;
using System.Management;
using System.Runtime.InteropServices;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Ellavan.Common.AuditCoreConfiguration;
using Microsoft.Win32;
using System.Data.SQLite;
using Ellavan.Common.Services;
using Ellavan.Auditing.Workflow;
using System.Security.Cryptography;


namespace Ellavan.ADA.Common
{
    public class Shared_Methods
    {
        public static string GetDateTimeStringRegional(DateTime dt)
        {
            // Both parts use the current culture's short formats, so the output changes with
            // regional settings.
            return dt.Date.ToShortDateString() + " " + dt.ToShortTimeString();
        }

        public static string RemoveHTMLTags(string text)
        {
            if (String.IsNullOrEmpty(text))
                return string.Empty;

            try
            {
                // Hashtable enumeration order is not defined, so the tags are handled in no fixed
                // order. An empty value removes only the opening marker; a non-empty value also
                // removes the matching closing tag.
                Hashtable tags = new Hashtable()
                {
                    { "<HTML>", "<HTML>" },
                    { "<HTMLxmlns", "<HTMLxmlns" },
                    { "<BODY>", "<BODY>" },
                    { "<P>", "<P>" },
                    { "</P>", string.Empty },
                    { "<B>", "<B>" },
                    { "&copy;", "&copy;" }
                }; 

                // Each key is searched as is. For example, the key "<P>" is searched as "<P>".
                foreach(DictionaryEntry de in tags)
                {
                    string tag = de.Key.ToString(), 
                           tag2 = de.Value.ToString();

                    bool removeNext = true;
                    // Each pass removes one opening match up to the next '>', then one closing
                    // tag. For "<B>Hi</B>", removing "<B>" gives "Hi</B>" and removing "</B>"
                    // gives "Hi". The next pass finds no "<B>" and breaks. Matching is
                    // case-sensitive, so "<b>" is left in place.
                    do
                    {
                        int pos = text.IndexOf(tag);
                        if (pos == -1)
                            break;

                        int end = text.IndexOf(">", pos);
                        // When no '>' follows the key, nothing is removed and the loop stops after
                        // this pass, so the same key is not found forever.
                        if (pos != -1 && end != -1)
                            text = text.Remove(pos, end - pos + 1);
                        else
                            removeNext = false;

                        end = -1;
                        pos = -1;

                        if (!String.IsNullOrEmpty(tag2))
                        {
                            pos = text.IndexOf("</" + tag.Substring(1));
                            if (pos == -1)
                                break;

                            end = text.IndexOf(">", pos);
                            if (pos != -1 && end != -1)
                                text = text.Remove(pos, end - pos + 1);
                        }
                    } while (removeNext);
                }
            }
            catch
            {
            }

            // Any exception lands in the empty catch, and the text is returned as far as it had
            // been stripped.
            return text;
        }
        public static string GetProviderRegistryValue(string productcode, string KeyName, string def_ret_val)
        {
            string reg_value = def_ret_val;

            // The value comes from DB_Utils.GetRegistryDBSetting with an empty first argument. A
            // null result falls back to def_ret_val; anything else is turned into a string.
            var dbValue = DB_Utils.GetRegistryDBSetting(String.Empty, productcode, KeyName);
            if (dbValue != null)
            {
                reg_value = dbValue.ToString();
            }

            return reg_value;
        }

        public static bool GetTraceLevelFromReg()
        {
            // Tracing is on for any stored value other than exactly "0". A missing setting
            // defaults to "0" and gives false, while "1" or "00" gives true.
            return ! GetProviderRegistryValue(EllavanLists.FileFolderOperations.GetProviderProductCode(), @"TraceOutputOption", @"0").Equals(@"0");
        }
    }

    public class SimpleRegTool
    {
        private RegistryX64.ACCESS_REGISTRY accessreg;

        public SimpleRegTool(bool bActAsWin64App)
        {
            // KEY_WOW64_64KEY lets a 32-bit process open the 64-bit registry view.
            if (bActAsWin64App)
                accessreg = RegistryX64.ACCESS_REGISTRY.KEY_WOW64_64KEY;
            else
                accessreg = RegistryX64.ACCESS_REGISTRY.None;
        }

        public bool CheckKeyPresent(IntPtr rKey, string strKey)
        {
            bool bRes = false;
            IntPtr key = IntPtr.Zero;
            try
            {
                // RegOpenKeyEx returns 0 on success. The result is true only on success with a
                // non-zero handle, and only that subkey handle is closed, never rKey.
                bRes = (RegOpenKeyEx(rKey, strKey, 0, Convert.ToInt32(RegistryX64.ACCESS_REGISTRY.KEY_READ | accessreg), out key) == 0) && key != IntPtr.Zero;
            }
            catch
            {
                bRes = false;
            }
            finally
            {
                if (key != IntPtr.Zero)
                    RegCloseKey(key);
            }
            return bRes;
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegOpenKeyEx")]
        private static extern int RegOpenKeyEx(IntPtr hKey,string subKey,uint ulOptions,int sam,out IntPtr hkResult);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegCloseKey")]
        private static extern int RegCloseKey(IntPtr hKey);
    }

    public class Singleton<T> where T : class
    {
        public static T Instance
        {
            get
            {
                return InstanceHolder.GetInstance();
            }
        }

        private sealed class InstanceHolder
        {
            /// <summary>
            /// This nested type's initializer runs once and thread-safely. If T has no non-public
            /// parameterless constructor, GetConstructor returns null and every read of Instance
            /// throws TypeInitializationException.
            /// </summary>
            private static readonly T instance =
                (T)typeof(T).GetConstructor(
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
                    null,
                    Type.EmptyTypes,
                    new System.Reflection.ParameterModifier[0]).Invoke(null);

            public static T GetInstance()
            {
                return instance;
            }
        }
    }
}
