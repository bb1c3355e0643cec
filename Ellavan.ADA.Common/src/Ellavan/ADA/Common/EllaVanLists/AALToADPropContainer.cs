/*
 * Turns rows from a data reader into lookups from alternative property names to one mapped name.
 * Each source row arrives with the mapped name as its key and a comma-separated list of names as
 * its value, and ParseDictionary flips this so each cleaned name list points at its cleaned
 * target. MapPropName translates a name through the first list holding it. ContainPropName only
 * reports whether any list holds the name, either ignoring case or by wildcard matching.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.ADA.Common.EllavanLists
{
    public class AALToADPropContainer
    {
        /// <summary>
        /// Keyed by list instances, which compare by reference, so each parsed row gets its own
        /// entry and every lookup scans all entries.
        /// </summary>
        protected Dictionary <List <string>, string> properties;

        public AALToADPropContainer()
        {
            properties = new Dictionary<List<string>, string>();
        }
            
        public AALToADPropContainer(IDataReader dataReader, bool readCommentedRows)
        {
            var dictionaryProperties = dataReader.GetData(readCommentedRows);

            properties = new Dictionary<List<string>, string>();
            properties = ParseDictionary(dictionaryProperties);

        }

        protected Dictionary <List <string>, string> ParseDictionary(Dictionary <string, string> d)
        {
            var output = new Dictionary<List<string>, string>();
            List<string> keys;

            foreach (var pair in d)
            {
                try
                {
                    // Empty pieces are dropped, so "cn, name,," gives "cn" and " name", which
                    // PrepareKeyList trims to "cn" and "name"; a null value throws here and lands
                    // in the catch.
                    keys = new List<string>(pair.Value.Split(new[] { ',' },
                                                               StringSplitOptions.RemoveEmptyEntries));
                    PrepareKeyList(keys);
                    output[keys] = PrepareValue(pair.Key);
                }
                catch (Exception ex)
                {
                    Trace.TraceError(
                        "Exception occured while parsing config from AAL-to-AD mapping file.{0}Cannot apply settings from the file",
                        ex.ToString());
                    // One bad row discards every row, so no partial mapping is applied.
                    return new Dictionary<List<string>, string>();
                }
            }
            return output;
        }

        protected string PrepareValue(string value)
        {
            // Keeps only the text after the first dot, and only when that dot is neither the first
            // nor the last character: "user.mail" becomes "mail" and "a.b.c" becomes "b.c", while
            // ".mail" and "mail." pass through unchanged.
            var pos = value.IndexOf('.');
            if (pos > 0) //value is document type. Trim it if needed
            {
                if (pos < value.Length - 1)
                    value = value.Substring(pos + 1);
            }
            return value;
        }

        protected void PrepareKeyList(List<string> list)
        {
            // Edits entries in place: each is trimmed, and one that starts with "(A,F)" and has
            // text after the closing parenthesis loses everything up to it; what follows is not
            // trimmed again.
            for (var i = 0; i <= list.Count - 1; i++)
            {
                string key = list[i].Trim();
                var pos = -1;
                if (key.StartsWith("(A,F)"))
                {
                    pos = key.IndexOf(')');
                    if (pos > 0 && pos < key.Length - 1)
                        key = key.Substring(pos + 1);
                }

                list[i] = key;
            }
        }

        public virtual string MapPropName(string s)
        {
            
            foreach (var pair in properties)   
            {
                // List.Contains compares strings ordinally, so unlike ContainPropName this match
                // is case-sensitive; the first entry in enumeration order wins, and an unmatched
                // name comes back as given.
                if (pair.Key.Contains(s))
                {
                    return pair.Value.ToString();
                }
            }
            return s;
        }

        public virtual bool ContainPropName(string s)
        {
            return ContainPropName(s, false);
        }

        public virtual bool ContainPropName(string s, bool wildcards)
        {
            foreach (var pair in properties)
            {
                foreach (var key in pair.Key)
                {
                    if (wildcards)
                    {
                        if (AD_Utils.IsInWildcards(key, s))
                            return true;
                    }
                    else
                    {
                        if (key.ToLower() == s.ToLower())
                            return true;
                    }
                }
            }
            return false;
        }
    }
}
