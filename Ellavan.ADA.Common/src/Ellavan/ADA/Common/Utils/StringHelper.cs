/*
 * Removes repeated parts from a delimited message.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.ADA.Common.Utils
{
    public static class StringHelper
    {
        // The separator the group policy collector (017) removes repeated parts of a message by.
        public static readonly string StandardSeparator = Environment.NewLine;

        /// <summary>
        /// Splits on the whole splitter string and drops empty parts. Only the first occurrence of
        /// each part is kept, matched exactly and case-sensitively, and the kept parts are rejoined
        /// with the splitter in their original order. For "a|b|a||c" with "|" the result is
        /// "a|b|c"; an input made only of splitters gives an empty string.
        /// </summary>
        public static String RemoveDoubles(this String strMessage, String splitter)
        {
            Dictionary<string, string> pairs;
            String strResult = String.Empty;
            String[] arrMessages = strMessage.Split(new String[] { splitter }, 
                                                    StringSplitOptions.RemoveEmptyEntries);

            pairs = new Dictionary<string, string>();
            foreach (String item in arrMessages)
            {
                if (!pairs.ContainsKey(item))
                {
                    pairs[item] = String.Empty;
                    if (strResult.Length > 0)
                        strResult += splitter;
                    strResult += item;
                }
            }

            return strResult;
        }
    }
}
