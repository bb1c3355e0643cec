using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Ellavan.ADA.Common;

namespace Ellavan.ADA.GroupPolicy.ObjectParsing
{
    [DataContract]
    public class GPOSetting
    {
        //Every setting in its original state
        //Column[0] is a setting name
        //Column[1] is a value in short format
        //Column[2] is a value in multi-line format, usually with CRLF, which means an array
        //Column[3] is a short link name
        //Column[4] is a link guid
        [DataMember] public List<string> Columns;
        /// <summary>
        /// HasOrder is not a DataMember, so it is lost on serialization.
        /// </summary>
        private bool _hasOrder;

        public bool VisitedOnCompare = false;
        public GPOSetting()
        {
            Columns = new List<string>();
        }

        /// <summary>
        /// Columns are compared after lowercasing, splitting on commas and sorting, so "b,A" equals
        /// "a,B". The column count and each column's item count must match. A null column throws.
        /// </summary>
        public bool IsEqualTo(GPOSetting gs)
        {
            if (gs.Columns.Count != this.Columns.Count)
            {
                return false;
            }
            for (int i = 0; i < gs.Columns.Count; ++i)
            {
                string[] newcol = gs.Columns[i].ToLower().Split(new[] { ','});
                string[] oldcol = this.Columns[i].ToLower().Split(new[] { ',' });
                if (newcol.Length != oldcol.Length)
                {
                    return false;
                }
                AD_Utils.SortStringArray(newcol, true);
                AD_Utils.SortStringArray(oldcol, true);
                string newsorts = String.Join("", newcol);
                string oldsorts = String.Join("", oldcol);
                if (string.Compare(newsorts, oldsorts) != 0)
                {
                    Trace.TraceInformation("GPOSetting.IsEqualTo() found mismatch");
                    return false;
                }
            }
            return true; 
        }
        public bool HasOrder { get => _hasOrder; set => _hasOrder = value; }
    }
}
