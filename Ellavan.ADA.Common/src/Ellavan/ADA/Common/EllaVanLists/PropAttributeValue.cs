/*
 * Parses a mapping string of the form class:attribute or class:attribute:value into its parts and
 * compares two instances case-insensitively on class, attribute and value. Prefixes and
 * ReportValue are not filled by the constructor and are not part of the comparison.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
namespace Ellavan.ADA.Common.EllavanLists
{
    public class PropAttributeValue : IEquatable<PropAttributeValue>
    {
        /// <summary>
        /// Stays null after construction; nothing in this class assigns it.
        /// </summary>
        public Dictionary<EllaVanPrefixes, string> Prefixes = null;
        public string ClassName = null;
        public string AttributeName = null;
        public string AttributeValue = null;
        
        public string ReportValue = null;
        public PropAttributeValue(String s)
        {
            ClassName = string.Empty;
            AttributeName = string.Empty;
            AttributeValue = string.Empty;
            ReportValue = string.Empty;
            bool bOk = true;
            if (s.Contains(":"))
            {
                // RemoveEmptyEntries drops empty pieces, so "user::title" still gives two parts.
                // For example, "user:title:Manager" gives ClassName user, AttributeName title and
                // AttributeValue Manager. Four or more parts set only class and attribute, because
                // AttributeValue is taken only when there are exactly three.
                string[] parts = s.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 2)
                {
                    ClassName = parts[0];
                    AttributeName = parts[1];
                    if (parts.Length == 3)
                    {
                        AttributeValue = parts[2];
                    }
                }
                else bOk = false;
            }
            else bOk = false;
            // Input with no colon, or with fewer than two non-empty pieces such as "user:", is
            // traced and then rejected with an exception.
            if(!bOk)
            {
                System.Diagnostics.Trace.TraceError("Wrong attribute mapping string:{0}", s);
                throw new Exception("Wrong attribute mapping string");
            }
        }

        # region IEquatable<PropAttributeValue> Members

        public bool Equals(PropAttributeValue other)
        {
            // All three fields are compared ignoring case, and all three must match.
            if (string.Compare(this.ClassName, other.ClassName, true) == 0 &&
                string.Compare(this.AttributeName, other.AttributeName, true) == 0)
                return string.Compare(this.AttributeValue, other.AttributeValue, true) == 0;
            return false;
        }

        # endregion
    }
}
