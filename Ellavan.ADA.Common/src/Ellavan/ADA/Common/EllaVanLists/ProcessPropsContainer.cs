// parse ProcessAddedProperties.txt 
#region

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Tools;

#endregion

namespace Ellavan.ADA.Common.EllavanLists
{
    /// <summary>
    /// Singleton holding four lists read from files under the install directory. Each property
    /// loads its file on first access and keeps the result for the life of the instance, so later
    /// edits to the file are not seen. A missing file is cached as an empty list.
    /// </summary>
    public class ProcessPropsContainer : Singleton<ProcessPropsContainer>
    {
        private string instDir;

        private List <string []> m_ProcessAddedProps;
        private List <string []>  m_ProcessDeletedProps;
        private List <string []>  m_ProcessModifiedProps;

        private List <string []> m_AddOldPropsForReports;

        private ProcessPropsContainer()
        {
            // The install directory comes from the InstDir registry value and is read once, when
            // the singleton is built.
            instDir = RegistryMethods.GetRegistryKey(string.Empty, string.Empty, "InstDir");
        }

        // added
        public List <string []>  AddOldPropsForReports  // @"Configuration\AddOldPropsForReports.txt"
        {
            get
            {
                if (m_AddOldPropsForReports == null)
                {
                    TxtFile2DoubleArray(out m_AddOldPropsForReports, Path.Combine(instDir, @"Configuration\AddOldPropsForReports.txt"));
                }

                return m_AddOldPropsForReports;
            }
        }

         // added
        public List <string []> ProcessAddedProps  // @"Configuration\ADA_AddADObject.txt"
        {
            get
            {
                if (m_ProcessAddedProps == null)
                {
                    TxtFile2DoubleArray(out m_ProcessAddedProps, Path.Combine(instDir, @"Configuration\ADA_AddADObject.txt"));
                }

                return m_ProcessAddedProps;
            }
        }

        // deleted
        public List <string []> ProcessDeletedProps // @"Configuration\ADA_DeleteADObject.txt"
        {
            get
            {
                if (m_ProcessDeletedProps == null)
                {
                    TxtFile2DoubleArray(out m_ProcessDeletedProps, Path.Combine(instDir, @"Configuration\ADA_DeleteADObject.txt"));
                }

                return m_ProcessDeletedProps;
            }
        }

        // modified
        public List <string []> ProcessModifiedProps  // @"Configuration\ADA_ModifyADObject.txt"
        {
            get
            {
                if (m_ProcessModifiedProps == null)
                {
                    TxtFile2DoubleArray(out m_ProcessModifiedProps, Path.Combine(instDir, @"Configuration\ADA_ModifyADObject.txt"));
                }

                return m_ProcessModifiedProps;
            }
        }

        #region Обработка значений системных

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static List <string[]> GetPropWithPrefix(List <string[]> props, string prefix)
        {
            List <string[]> retVal = new List<string[]>();

            foreach (var currProp in props)
            {
                if (String.Compare(currProp[0], prefix, true) != 0)
                    continue;

                string[] newProp = new string[5];
                var pair = currProp[1].Split(':');
                if (pair.Length == 2)
                {
                    newProp[0] = pair[0];
                    newProp[1] = pair[1];
                    newProp[2] = currProp[2];
                    newProp[3] = currProp[3];
                    newProp[4] = currProp[4];

                    retVal.Add(newProp);
                }
            }

            return retVal;
        }

        #endregion

        #region PrivateMethods

        /// <summary>
        /// Reads lines of the form name=value=original into five-element rows {name, value,
        /// original, "unOmit" or "omit", char flag}. Example: "Char~user=a=b=%x" gives {"user",
        /// "a=b", "x", "unOmit", "True"}.
        /// </summary>
        private void TxtFile2DoubleArray(out List <string[]> retVal, string path)
        {
            const string comment = "~";
            const string enumPrefix = ":";
            const string tab = "=";
            const string charPrefix = "Char~";

            retVal = new List<string []>();
            if (File.Exists(path))
            {
                List <string> toArrays = (File.ReadAllLines(path)).ToList();

                string fullPropertyName;
                string value;
                string valueOriginal;
                bool isUnOmit;
                bool isCharObject;

                foreach (var currToArray in toArrays)
                {
                    if (!String.IsNullOrEmpty(currToArray))
                    {
                        // Lines starting with '~' are comments. Empty lines skip this check but
                        // are dropped below because they hold no '='.
                        if (currToArray[0] == comment[0])
                            continue; // comment / skip
                    }

                    #region read contents

                    int i1 = currToArray.IndexOf(tab);
                    int i2 = currToArray.LastIndexOf(tab);

                    // A line needs at least two '=' signs: the first ends the name, the last
                    // starts the original, and everything between them, other '=' included, is the
                    // value.
                    if (i2 < i1 || i2 == i1)
                        continue;

                    fullPropertyName = currToArray.Substring(0, i1);
                    value = currToArray.Substring(i1 + 1, i2 - i1 - 1);

                    valueOriginal = currToArray.Substring(i2 + 1);
                    isUnOmit = false;

                    if (!String.IsNullOrEmpty(valueOriginal))
                    {
                        // A leading '%' on the original marks the row as unOmit and is removed, so
                        // "%" alone leaves an empty original.
                        if (valueOriginal[0].ToString() == "%")
                        {
                            isUnOmit = true; // unOmit type
                            if (valueOriginal.Length == 1)
                                valueOriginal = string.Empty;
                            else valueOriginal = valueOriginal.Substring(1);
                        }
                    }
                    
                    // Names containing "char~" in any case lose everything up to and including
                    // their first '~' and are flagged as char objects.
                    if (fullPropertyName.ToLower().Contains(charPrefix.ToLower()))
                    {
                        fullPropertyName = fullPropertyName.Substring(fullPropertyName.IndexOf('~') + 1);
                        isCharObject = true;
                    }
                    else isCharObject = false;

                    // The omit kind and char flag are stored as strings, so readers compare the
                    // text "unOmit"/"omit" and "True"/"False".
                    retVal.Add(new [] {fullPropertyName, value, valueOriginal, (isUnOmit ? "unOmit" : "omit"), isCharObject.ToString()});
                    #endregion
                }
            }
        }

        #endregion
    }
}
