/*
 * Applies an incremental change to a delimited multi-value string. The old value and the added and
 * removed lists are each split and unescaped with MultiValue.MultiValueToList. BuildProperlyValue
 * keeps only additions that are not already present and removals that are present. The result is
 * then rebuilt with each written item escaped again, and when nothing effective changes the old
 * string comes back untouched.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Collections.Generic;
using Ellavan.Common.Services;
using Ellavan.ADA.Common.Properties;
using Ellavan.ADA.Common.Utils;
namespace Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations
    {
    public static class MultiValueIncremental
        {
        /// <summary>
        /// Build new multi-value string using old string and strings containing added/removed multivalue properties
        /// </summary>
        public static string BuildNewValue(string possibleAdded, string possibleRemoved, string oldValue, string delimeter)
            {
            // Null inputs throw, but empty strings are allowed and mean no items; the delimiter
            // must be non-empty because it is used both to split and to strip the trailing copy.
            ThrowHelper.ThrowIfNull(possibleAdded, "possibleAdded");
            ThrowHelper.ThrowIfNull(possibleRemoved, "possibleRemoved");
            ThrowHelper.ThrowIfNull(oldValue, "oldValue");
            ThrowHelper.ThrowIfNullOrEmpty(delimeter, "delimeter");

            if (string.IsNullOrEmpty(possibleAdded) && string.IsNullOrEmpty(possibleRemoved))
                {
                return oldValue;
                }

            string newValue = String.Empty;
            List<string> shouldBeAdded, shouldBeRemoved ;

            List<string> ifNameAreTheSame = new List<string>();
            shouldBeAdded = new List<string>();
            shouldBeRemoved = new List<string>();

            try
                {
                // Example with delimiter ";": old "a;b", added "c;b" and removed "a" give oldVals
                // [a, b], shouldBeAdded [c] because b already exists, shouldBeRemoved [a], and the
                // output "b;c".
                List<string> oldVals = MultiValue.MultiValueToList(oldValue, delimeter, true);
                BuildProperlyValue(oldVals, possibleAdded, delimeter, true, shouldBeAdded, ifNameAreTheSame);
                BuildProperlyValue(oldVals, possibleRemoved, delimeter, false, shouldBeRemoved, ifNameAreTheSame);

                if (shouldBeRemoved.Count == 0 && shouldBeAdded.Count == 0)
                    return oldValue;
                
                StringBuilder sb = new StringBuilder();
                // With no removals the old string is reused verbatim, still escaped, and new items
                // follow it; otherwise each kept item was unescaped on parse and must be escaped
                // again here.
                if (shouldBeRemoved.Count == 0)
                    {
                    if (!string.IsNullOrEmpty(oldValue))
                        sb.Append(oldValue + delimeter);
                    }
                else
                    {
                    foreach (string oldVal in oldVals)
                        {
                        if (!shouldBeRemoved.Contains(oldVal))
                            {
                            sb.Append(CharacterEscaper.EscapeString(oldVal) + delimeter);
                            }
                        }
                    }

                // Items are not trimmed or deduplicated, so an item listed twice in possibleAdded
                // is appended twice.
                foreach (string val in shouldBeAdded)
                    {
                    sb.Append(CharacterEscaper.EscapeString(val) + delimeter);
                    }
                
                newValue =  sb.ToString();
                if (newValue.EndsWith(delimeter))
                    { //remove trailing delimeter
                    newValue = newValue.Remove(newValue.Length - delimeter.Length);
                    }
                }
            catch (Exception ex)
                {
                // On any exception the warning is traced and the method returns whatever newValue
                // holds, normally String.Empty.
                Trace.TraceWarning(Properties.Resources.STR_ERROR_BUILDING_NEW_VAL, oldValue, possibleAdded, possibleRemoved, ex.ToString());
                }

            return newValue;
            }

        /// <summary>
        /// Sorts each parsed item of values against existingValues: for additions, absent items go
        /// to changedValues and present ones to sameValues; for removals the two are swapped.
        /// </summary>
        private static void BuildProperlyValue(List<string> existingValues, string values, string delimeter, bool isAdded, List<string> changedValues, List<string> sameValues)
            {
            foreach (var rawValue in MultiValue.MultiValueToList(values, delimeter, true))
                {
                var val = rawValue;
                if (isAdded)
                    {
                    if (existingValues.Contains(val))
                        {
                        sameValues.Add(val);
                        }
                    else
                        {
                        changedValues.Add(val);
                        }
                    }
                else
                    {
                    if (existingValues.Contains(val))
                        {
                        changedValues.Add(val);
                        }
                    else
                        {
                        sameValues.Add(val);
                        }
                    }
                }
            }
        }
    }
