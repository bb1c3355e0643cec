using System;
using System.Diagnostics;
using System.Collections.Generic;
using Ellavan.Common.Services;
using Ellavan.ADA.Common.Properties;
using Ellavan.ADA.Common.Utils;

namespace Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations
    {
    /// <summary>
    /// Class containing methods for working with multi-value object attributes
    /// </summary>
    public class MultiValue
        {
        /// <summary>
        /// Trims all elements in list
        /// </summary>
        public static void TrimListContents(List<string> lstStr)
            {
            // Throws on a null element.
            for (int i = (lstStr.Count - 1); i >= 0; i--)
                {
                lstStr[i] = lstStr[i].Trim();
                }
            }

        /// <summary>
        /// Compares multi-value properties. Return addedVals and removedVals string
        /// </summary>
        /// <param name="oldValOrigin"> A string value property </param>
        /// <param name="newValOrigin"> A string value property </param>
        public static void ProcessMultiValue(string oldValOrigin, string newValOrigin, ref string removed, ref string added, string delimeter)
            {
            // When both values are empty, removed and added stay exactly as the caller passed
            // them.
            if (String.IsNullOrEmpty(oldValOrigin) && String.IsNullOrEmpty(newValOrigin))
                return;                            
            
            try
                {
                // The escaped strings are split, and MultiValueToList unescapes each item once.
                List<string> oldValList = MultiValueToList(oldValOrigin, delimeter, true);
                List<string> newValList = MultiValueToList(newValOrigin, delimeter, true);

                TrimListContents(oldValList);
                TrimListContents(newValList);

                // Removes one copy of each common value from both lists, going backwards so
                // removals do not shift unvisited indexes. Duplicates are matched one for one: old
                // "a;a" against new "a" leaves "a" removed.
                for (int i = oldValList.Count - 1; i >= 0; i--)
                    {
                    string item = oldValList[i];
                    if (newValList.Contains(item))
                        {
                        newValList.Remove(item);
                        oldValList.Remove(item);
                        }
                    }

                // Runs the same match from the new side; after the first pass it normally finds
                // nothing left.
                for (int i = newValList.Count - 1; i >= 0; i--)
                    {
                    string item = newValList[i];
                    if (oldValList.Contains(item))
                        {
                        newValList.Remove(item);
                        oldValList.Remove(item);
                        }
                    }

                added = string.Empty;
                // Result items are not re-escaped, so a value containing the delimiter cannot be
                // split back apart.
                added = MultiValueToString(newValList, delimeter, false);

                removed = string.Empty;
                removed = MultiValueToString(oldValList, delimeter, false);
                }
            catch (Exception ex)
                {
                // On failure removed and added keep whatever they held before, possibly caller
                // values.
                Trace.TraceWarning(Properties.Resources.STR_ERROR_COMPARING_MULTIPLE_PROPS, oldValOrigin, newValOrigin, ex.ToString());
                }
            }


        /// <summary>
        /// Compares multi-value properties and returns result of comparison
        /// </summary>
        /// <param name="a"> A string value property </param>
        /// <param name="b"> A string value property </param>
        public static bool CompareValues(string a, string b, string delimeter)
            {
            string removedVals = string.Empty;
            string addedVals = string.Empty;

            ProcessMultiValue(a, b, ref removedVals, ref addedVals, delimeter);

            // True when the removed and added strings are equal. This covers no difference, but
            // also the rare case where the differences match as text.
            if (String.Compare(removedVals, addedVals) == 0)
                {
                return true; //the values have not changed
                }
            return false;
            }
        
        
        /// <summary>
        /// Splits value with multi-value string into list.
        /// All escaped values stay escaped
        /// </summary>
        /// <param name="value"> value to split </param>
        /// <param name="multiValuesDelimeter"> value delimeter </param>
        /// <returns> list of values </returns>
        public static List<string> SplitMultiValue(string value, string multiValuesDelimeter)
            {
            var result = new List<string>();
            try
                {
                // Each character of the delimiter is a separator, and empty items are kept: "a;;b"
                // gives "a", "", "b".
                string[] split = value.Split(multiValuesDelimeter.ToCharArray());
                foreach (string s in split)
                    {
                    result.Add(s);
                    }
                }
            catch (Exception ex)
                {
                // A null value or delimiter is logged and gives an empty list.
                Trace.TraceWarning(Properties.Resources.STR_ERROR_SPLITTING_MULTIPLE_VALUE, value, multiValuesDelimeter, ex.ToString());
                }
            return result;
            }


        /// <summary>
        /// Splits multi-value containing text into list of respective values
        /// </summary>
        /// <param name="multiValue"> multi-value to split </param>
        /// <param name="delimeter"> value delimeter </param>
        /// <param name="unescape"> flag if values should be unescaped </param>
        /// <returns> list of values </returns>
        public static List<string> MultiValueToList(string multiValue, string delimeter, bool unescape)
            {
            var list = new List<string>();
            if (!String.IsNullOrEmpty(multiValue))
                {
                list = SplitMultiValue(multiValue, delimeter);
                if (unescape)
                    { //let's unescape escaped characters
                    for (int i = 0; i < list.Count; i++)
                        {
                        list[i] = CharacterEscaper.UnescapeString(list[i]);
                        }
                    }
                }
            return list;
            }


        /// <summary>
        /// Joins items in string list into multi-value string
        /// </summary>
        /// <param name="values"> values to join </param>
        /// <param name="delimeter"> value delimeter </param>
        /// <param name="escape"> flag if values should be escaped </param>
        /// <returns> multivalue string </returns>
        public static string MultiValueToString(List<string> values, string delimeter, bool escape)
            {
            string multiValue = String.Empty;
            // No items give an empty string. Only one trailing delimiter is stripped, so an empty
            // last item is lost: ["a", ""] gives "a".
            if (values.Count != 0)
                {
                foreach (string item in values)
                    {
                    if (escape)
                        {
                        multiValue += CharacterEscaper.EscapeString(item) + delimeter;
                        }
                    else
                        {
                        multiValue += item + delimeter;
                        }
                    }
                if (multiValue.EndsWith(delimeter))
                    { //remove trailing delimeter
                    multiValue = multiValue.Remove(multiValue.Length - delimeter.Length);
                    }
                }
            return multiValue;
            }
        }
    }
