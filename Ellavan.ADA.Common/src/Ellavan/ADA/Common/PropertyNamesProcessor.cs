/*
 * Reads plain-text list files into Hashtables and looks property names up in them.
 * GetFilePathByExecModule resolves a file under the Active Directory omit-lists folder,
 * OmitElementsToHash and PropnamesToHash parse such files, and the two Map methods search the
 * parsed mapping by wildcard key.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.Common
{
    public static class PropertyNamesProcessor
    {
        public static string GetFilePathByExecModule(string fname, string managedObject)
        {
            string ret = FileFolderOperations.GetEllaVanFileFolder(eSessionProvider.espADCR, EllaVanFolders.OmitLists, managedObject, fname);
            // Dropping the trailing backslash and a leading .\ keeps one separator in the join:
            // folder C:\x\ with fname .\a.txt gives C:\x\a.txt.
            if (ret.EndsWith("\\"))
                ret = ret.Remove(ret.LastIndexOf("\\"));
            if (fname.StartsWith(@".\"))
                fname = fname.Remove(0, 2);
            // A name starting with a backslash is appended directly because Path.Combine would
            // treat it as rooted and discard the folder.
            if (fname.StartsWith("\\"))
                ret += fname;
            else
                ret = System.IO.Path.Combine(ret, fname);

            return ret;
        }

        public static void OmitElementsToHash(string fname, Hashtable m_Omit)
        {
            string s;
            // Clearing first means a missing file leaves the table empty; each non-blank line not
            // starting with # becomes a key with value 1, duplicates collapsing.
            m_Omit.Clear();
            if (File.Exists(fname))
            {
                StreamReader strm = new StreamReader(fname, Encoding.Default);
                while ((s = strm.ReadLine()) != null)
                {
                    s = s.Trim();
                    if (s.TrimStart().Length != 0)
                        if ((s.TrimStart())[0] != '#')
                            m_Omit[s.Trim()] = 1;
                }
                strm.Close();
            }
        }


        public static void PropnamesToHash(string fname, Hashtable propsMap, Hashtable propsType)
        {
            if (System.IO.File.Exists(fname))
            {
                StreamReader strm = new StreamReader(fname, Encoding.Default);
                string s;
                while ((s = strm.ReadLine()) != null)
                {
                    s = s.Trim();
                    if (s.TrimStart().Length != 0)
                        if ((s.TrimStart())[0] != '#')
                        {
                            // Lines read type (name) value: string (cn) Common Name stores Common
                            // Name in propsMap and string in propsType under cn. Lines without )
                            // are skipped; with no ( before it, the name is everything before )
                            // and no type is stored. Tables are not cleared, so later lines
                            // overwrite.
                            int hIndex = s.IndexOf(")");
                            int lIndex = -1;
                            if (hIndex != -1)
                                lIndex = s.IndexOf("(", 0, hIndex);
                            if (hIndex != -1)
                                propsMap[s.Substring(lIndex + 1, hIndex - lIndex - 1).Trim()] = s.Substring(hIndex + 1).Trim();                           
                            if ((lIndex != -1) && (propsType != null))
                                propsType[s.Substring(lIndex + 1, hIndex - lIndex - 1).Trim()] = s.Substring(0, lIndex).Trim();
                        }
                }
                strm.Close();
            }
        }

        public static string MapPropertyName(string propname, Hashtable propsMap)
        {
            string mapresult = null;

            // Returns the value of the first key matching by IsInWildcards, or null; Hashtable
            // order is unspecified, so with several matching keys the winner is not fixed.
            foreach (DictionaryEntry de in propsMap)
            {
                if (AD_Utils.IsInWildcards(propname, de.Key.ToString()))
                {
                    mapresult = de.Value.ToString();
                    break;
                }
            }

            return mapresult;
        }

        /// <summary>
        /// Same lookup, with keys matched by PropsIsInWildcardSimple.
        /// </summary>
        public static string MapAdPropertyName(string propname, Hashtable propsMap)
        {
            string result = null;
            foreach (DictionaryEntry de in propsMap)
            {
                if (AD_Utils.PropsIsInWildcardSimple(propname, de.Key.ToString()))
                {
                    result = de.Value.ToString();
                    break;
                }
            }
            return result;
        }
    }
}
