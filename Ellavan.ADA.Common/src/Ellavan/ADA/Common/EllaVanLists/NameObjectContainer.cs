/*
 * Holds two parsers for list rows. NameObjectContainer turns each row without a dot into a
 * container item through EllaVanListsUtils.ParseOmitListRow with prefix support, and yields null
 * for dotted rows. EllaVanContainer reads leading bracket groups such as [name=value] from a
 * string, keeps only names that match an EllaVanPrefixes member, and strips the prefix part from
 * the string it receives by reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.ADA.Common.EllavanLists
{
	public class NameObjectContainer: BaseNameContainer
	{
		public NameObjectContainer(IDictionary<string, string> items)
			: base(items)
		{
		}

		protected override ContainerItem Parse(string data)
		{
            ContainerItem containerItem = null;

            // Rows with a dot give null. Other rows hold no dot, so the object/property split
            // inside ParseOmitListRow never applies and only ObjectType and any colon prefixes are
            // set.
            if (!data.Contains('.'))
            {

                containerItem = EllaVanListsUtils.ParseOmitListRow(data, false, true);
            }

			return containerItem;
		}
	}

    /// <summary>
    /// Class for process containers with syntax [MTE=file] 
    /// </summary>
    public class EllaVanContainer
    {
        protected const char startPrefix = '[';
        protected const char endPrefix = ']';
        protected const char delimeterPrefix = '=';
        protected const char delimeterPrefixAlt = ':';

        /// <summary>
        /// Returns only the names; the values and the shortened string come from
        /// GetPrefixesWithValues.
        /// </summary>
        protected List<EllaVanPrefixes> GetPrefixes(ref string s)
        {
            List<EllaVanPrefixes> res = new List<EllaVanPrefixes>();

            var propses = GetPrefixesWithValues(ref s);

            foreach (var p in propses.Keys)
            {
                res.Add(p);
            }

            return res;
        }

        /// <summary>
        /// Example: "[A=x]rest", with A a member name, gives {A: "x"} and leaves s as "rest". Names
        /// are matched case-insensitively after trimming, unknown names are dropped, and a repeated
        /// name keeps its last value.
        /// </summary>
        protected Dictionary<EllaVanPrefixes, string> GetPrefixesWithValues(ref string s)
        {
            Dictionary<EllaVanPrefixes, string> prefixes =  new Dictionary<EllaVanPrefixes, string>();
            
            if (!string.IsNullOrEmpty(s))
            {
                if (s.Length >= 2)
                {
                    string prefix = string.Empty;
                    string prefixValue = string.Empty;

                    bool enableAddingPrefixValue = false;

                    // Reading only starts when the first character is '['; otherwise no prefixes
                    // are collected.
                    bool readPrefixes = s[0] == startPrefix;

                    int uPos = 1;

                    while (readPrefixes && uPos < s.Length)
                    {
                        switch (s[uPos])
                        {
                            // A '[' inside a group discards what was collected so far for that
                            // group.
                            case startPrefix:
                                prefix = string.Empty;
                                prefixValue = string.Empty;
                                enableAddingPrefixValue = false;
                                break;
                            case endPrefix:
                                if (!string.IsNullOrEmpty(prefix))
                                {
                                    var d = Enum.GetValues(typeof(EllaVanPrefixes));

                                    foreach (var pref in d)
                                    {
                                        if (string.Compare(pref.ToString(), prefix.Trim(), true) == 0)
                                        {
                                            prefixes[((EllaVanPrefixes) pref)] = prefixValue.Trim();
                                            break;
                                        }
                                    }
                                }

                                readPrefixes = false;
                                break;
                            // The first '=' or ':' switches from name to value, and later ones
                            // become part of the value, so "[A=b:c]" gives value "b:c".
                            case delimeterPrefix:
                                if (enableAddingPrefixValue) prefixValue += s[uPos];
                                enableAddingPrefixValue = true;
                                break;
                            case delimeterPrefixAlt:
                                if (enableAddingPrefixValue) prefixValue += s[uPos];
                                enableAddingPrefixValue = true;
                                break;
                            default:
                                if (enableAddingPrefixValue)
                                {
                                    prefixValue += s[uPos];
                                }
                                else
                                {
                                    prefix += s[uPos];
                                }
                                break;
                        }

                        ++uPos;

                        // Parsing resumes only when a '[' immediately follows the ']'; any other
                        // character ends the prefix section.
                        if (!readPrefixes && uPos < s.Length && s[uPos] == startPrefix)
                        {
                            readPrefixes = true;
                        }
                    }

                    // The cut uses the last ']' in the whole string, even when s did not start
                    // with '[': "a]b" becomes "b" with no prefixes, and a ']' after the prefixes
                    // also moves the cut. Without any ']' the string is left unchanged.
                    int nFPos = s.LastIndexOf(']');
                    if (nFPos >= 0)
                    {
                        if (nFPos == s.Length - 1) s = string.Empty;
                        else s = s.Substring(nFPos + 1);
                    }
                }
            }

            return prefixes;
        }
    }
}
