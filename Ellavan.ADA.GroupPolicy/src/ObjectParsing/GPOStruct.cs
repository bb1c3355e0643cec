/*
 * Holds a parsed policy report as a table of attributes and an ordered list of containers.
 * GetElementByPathAndHeaders finds another container with the same path and headers. Dump writes
 * the whole structure to the trace output, one line per attribute, header row and setting row.
 */
namespace Ellavan.ADA.GroupPolicy.ObjectParsing
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    using Ellavan.ADA.Common;

    [DataContract]
    public class GPOStruct
    {
        #region Public Fields

        [DataMember] public Hashtable Attributes;
        [DataMember] public List<GPOContainer> Elements;

        #endregion Public Fields

        #region Public Constructors

        public GPOStruct()
        {
            Attributes = new Hashtable();
            Elements = new List<GPOContainer>();
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Returns a container other than gcin itself (compared by reference) whose path and
        /// headers equal gcin's, case-sensitively. Searching backwards returns the last such
        /// duplicate and forwards the first: with gcin at index 0 and twins at 2 and 5, forwards
        /// gives 2 and backwards gives 5.
        /// </summary>
        public GPOContainer GetElementByPathAndHeaders(GPOContainer gcin, bool bIterateBackwards)
        {
            GPOContainer ts;

            if (bIterateBackwards)
            {
                for (int i = Elements.Count - 1; i >= 0; --i)
                {
                    ts = Elements[i];
                    // The count check is a quick filter before the full header comparison.
                    if (ts.Headers.Count == gcin.Headers.Count)
                    {
                        if (!ReferenceEquals(ts, gcin) && string.Compare(ts.Path, gcin.Path) == 0 && ts.IsHeadersEqualTo(gcin.Headers))
                        {
                            return ts;
                        }
                    }
                }
            }
            else
            {
                foreach (GPOContainer gs in Elements)
                {
                    if (gs.Headers.Count == gcin.Headers.Count)
                    {
                        if (!ReferenceEquals(gs, gcin) && string.Compare(gs.Path, gcin.Path) == 0 && gs.IsHeadersEqualTo(gcin.Headers))
                        {
                            return gs;
                        }
                    }
                }
            }
            return null;
        }

        public void Dump()
        {
            Trace.TraceInformation("--- Dump attributes ---");
            string space = "    ";

            // Hashtable enumeration order is unspecified, so attribute lines may come out in any
            // order.
            foreach (DictionaryEntry de in Attributes)
            {
                Trace.TraceInformation(space + de.Key.ToString() + " = " + de.Value.ToString());
            }

            Trace.TraceInformation("--- Dump tables ---");
            foreach (GPOContainer ds in Elements)
            {
                space = "    ";
                Trace.TraceInformation(space + "Path: " + ds.Path);

                space = "        ";
                Trace.TraceInformation(space + "Headers list:");
                space = "            ";
                string headers = space;
                // Each header row and each setting row is traced as one line of tab-separated
                // values, indented under its container's path.
                foreach (string header in ds.Headers)
                {
                    headers += header + "\t";
                }
                Trace.TraceInformation(headers);

                space = "        ";
                Trace.TraceInformation(space + "Rows list:");
                space = "            ";
                foreach (GPOSetting row in ds.Settings)
                {
                    headers = space;
                    foreach (string column in row.Columns)
                    {
                        headers += column + "\t";
                    }
                    Trace.TraceInformation(headers);
                }
            }
        }

        #endregion Public Methods
    }
}
