/*
 * Holds several named sets of directory attribute names, each a Hashtable whose keys are names
 * looked up through ResourceStrings. It also keeps a table of comparison levels and a table of
 * per-attribute setter delegates. The constructor copies each name array into its set, puts every
 * multi-value and grouped name into comparison group 1, and registers SetBinaryAttribute for one
 * attribute. IsNeedCompare reads the comparison groups to decide whether a property should be
 * compared between two levels. SetBinaryAttribute writes a hex string into a DirectoryEntry
 * property as bytes.
 */
using System;
using System.Collections;
using System.DirectoryServices;

namespace Ellavan.ADA.Common
{
    public partial class ADAttributes
    {
        /// <summary>
        /// Each *Set table works as a set: keys are attribute names and values are null, so
        /// membership is a key lookup. Keys use the default case-sensitive string comparison.
        /// </summary>
        internal Hashtable PrimaryAttributeSet = new Hashtable();
        internal Hashtable TertiaryAttributeSet = new Hashtable();
        internal Hashtable SecondaryAttributeSet = new Hashtable();
        internal Hashtable SingleAttributeSet = new Hashtable();
        /// <summary>
        /// Maps an attribute name to an AttributeSetter; the constructor registers one entry.
        /// </summary>
        internal Hashtable AttributeSetters = new Hashtable();
        internal Hashtable MultiValueAttributeSet = new Hashtable();
        internal Hashtable GroupedAttributeSet = new Hashtable();
        /// <summary>
        /// Keyed by integer level: 0 maps to null and 1 to an ArrayList of names. For any other
        /// level the Hashtable indexer returns null, which IsNeedCompare skips like an empty group.
        /// </summary>
        internal Hashtable ComparisonGroups = new Hashtable();
        internal Hashtable IgnoredAttributeSet = new Hashtable();
        /// <summary>
        /// Field initializers run before the constructor body, so these arrays are already filled
        /// when the constructor copies them into the sets. Every instance calls ResourceStrings
        /// again for each entry. Some resource ids appear in more than one array, such as one
        /// shared by the primary and secondary lists, so one name can belong to several sets.
        /// </summary>
        internal string[] PrimaryAttributeNames = new string[]
        {
            ResourceStrings.GetString(-1403015103),
            ResourceStrings.GetString(-1403015062),
            ResourceStrings.GetString(-1403015045),
            ResourceStrings.GetString(-1403015053),
            ResourceStrings.GetString(-1403015160),
            ResourceStrings.GetString(-1403015141),
            ResourceStrings.GetString(-1403015123),
            ResourceStrings.GetString(-1403015105),
            ResourceStrings.GetString(-1403014707),
            ResourceStrings.GetString(-1403014694),
            ResourceStrings.GetString(-1403014680),
            ResourceStrings.GetString(-1403014666),
            ResourceStrings.GetString(-1403014780),
            ResourceStrings.GetString(-1403014764),
            ResourceStrings.GetString(-1403014729),
            ResourceStrings.GetString(-1403014845),
            ResourceStrings.GetString(-1403014829),
            ResourceStrings.GetString(-1403014813),
            ResourceStrings.GetString(-1403014794),
            ResourceStrings.GetString(-1403014903),
            ResourceStrings.GetString(-1403014885),
            ResourceStrings.GetString(-1403014893),
            ResourceStrings.GetString(-1403014854),
            ResourceStrings.GetString(-1403014451),
            ResourceStrings.GetString(-1403014464),
            ResourceStrings.GetString(-1403014448),
            ResourceStrings.GetString(-1403014430),
            ResourceStrings.GetString(-1403014409),
            ResourceStrings.GetString(-1403014504),
            ResourceStrings.GetString(-1403014466),
            ResourceStrings.GetString(-1403014589),
            ResourceStrings.GetString(-1403014547),
            ResourceStrings.GetString(-1403014543),
            ResourceStrings.GetString(-1403014610),
            ResourceStrings.GetString(-1403014605),
            ResourceStrings.GetString(-1403014161),
            ResourceStrings.GetString(-1403014152),
            ResourceStrings.GetString(-1403014265),
            ResourceStrings.GetString(-1403014251),
            ResourceStrings.GetString(-1403014238),
            ResourceStrings.GetString(-1403014321),
            ResourceStrings.GetString(-1403014333),
            ResourceStrings.GetString(-1403014304),
            ResourceStrings.GetString(-1403014287),
            ResourceStrings.GetString(-1403014371),
            ResourceStrings.GetString(-1403014362),
            ResourceStrings.GetString(-1403014348),
            ResourceStrings.GetString(-1403024191),
            ResourceStrings.GetString(-1403024146),
            ResourceStrings.GetString(-1403024153),
            ResourceStrings.GetString(-1403024132),
            ResourceStrings.GetString(-1403024143),
            ResourceStrings.GetString(-1403024227),
            ResourceStrings.GetString(-1403024217),
            ResourceStrings.GetString(-1403024197),
            ResourceStrings.GetString(-1403024207),
            ResourceStrings.GetString(-1403024294),
            ResourceStrings.GetString(-1403024286),
            ResourceStrings.GetString(-1403024272),
            ResourceStrings.GetString(-1403024356)
        };
        internal string[] SecondaryAttributeNames = new string[]
        {
            ResourceStrings.GetString(-1403024346),
            ResourceStrings.GetString(-1403024332),
            ResourceStrings.GetString(-1403023906),
            ResourceStrings.GetString(-1403014666),
            ResourceStrings.GetString(-1403023898),
            ResourceStrings.GetString(-1403023879),
            ResourceStrings.GetString(-1403023991),
            ResourceStrings.GetString(-1403023975),
            ResourceStrings.GetString(-1403023964),
            ResourceStrings.GetString(-1403024050),
            ResourceStrings.GetString(-1403024039),
            ResourceStrings.GetString(-1403024032),
            ResourceStrings.GetString(-1403024114),
            ResourceStrings.GetString(-1403024125),
            ResourceStrings.GetString(-1403024111),
            ResourceStrings.GetString(-1403024066),
            ResourceStrings.GetString(-1403023666),
            ResourceStrings.GetString(-1403023679),
            ResourceStrings.GetString(-1403023639),
            ResourceStrings.GetString(-1403014348),
            ResourceStrings.GetString(-1403023732),
            ResourceStrings.GetString(-1403023723),
            ResourceStrings.GetString(-1403023710),
            ResourceStrings.GetString(-1403023693),
            ResourceStrings.GetString(-1403023807),
            ResourceStrings.GetString(-1403023764),
            ResourceStrings.GetString(-1403023751),
            ResourceStrings.GetString(-1403023863),
            ResourceStrings.GetString(-1403015926),
            ResourceStrings.GetString(-1403023853),
            ResourceStrings.GetString(-1403023412),
            ResourceStrings.GetString(-1403023407),
            ResourceStrings.GetString(-1403023374),
            ResourceStrings.GetString(-1403023485),
            ResourceStrings.GetString(-1403012684),
            ResourceStrings.GetString(-1403023446)
        };
        internal string[] TertiaryAttributeNames = new string[]
        {
            ResourceStrings.GetString(-1403023456),
            ResourceStrings.GetString(-1403023542),
            ResourceStrings.GetString(-1403023528),
            ResourceStrings.GetString(-1403023516),
            ResourceStrings.GetString(-1403023491),
            ResourceStrings.GetString(-1403023611),
            ResourceStrings.GetString(-1403023575),
            ResourceStrings.GetString(-1403025206),
            ResourceStrings.GetString(-1403025189),
            ResourceStrings.GetString(-1403025176),
            ResourceStrings.GetString(-1403015177),
            ResourceStrings.GetString(-1403025160),
            ResourceStrings.GetString(-1403012684),
            ResourceStrings.GetString(-1403025274),
            ResourceStrings.GetString(-1403024125),
            ResourceStrings.GetString(-1403025261),
            ResourceStrings.GetString(-1403025240),
            ResourceStrings.GetString(-1403025223),
            ResourceStrings.GetString(-1403024207),
            ResourceStrings.GetString(-1403025342),
            ResourceStrings.GetString(-1403025325),
            ResourceStrings.GetString(-1403025312),
            ResourceStrings.GetString(-1403025394)
        };
        /// <summary>
        /// Holds one name, which also appears in the primary list.
        /// </summary>
        internal string[] SingleAttributeNames = new string[]
        {
            ResourceStrings.GetString(-1403014371)
        };
        /// <summary>
        /// Each of these names is also added to comparison group 1 by the constructor.
        /// </summary>
        internal string[] MultiValueAttributeNames = new string[]
        {
            ResourceStrings.GetString(-1403025380),
            ResourceStrings.GetString(-1403025367),
            ResourceStrings.GetString(-1403025354),
            ResourceStrings.GetString(-1403024955),
            ResourceStrings.GetString(-1403024943),
            ResourceStrings.GetString(-1403024910),
            ResourceStrings.GetString(-1403025004),
            ResourceStrings.GetString(-1403024965),
            ResourceStrings.GetString(-1403025084),
            ResourceStrings.GetString(-1403025048),
            ResourceStrings.GetString(-1403025144),
            ResourceStrings.GetString(-1403025116),
            ResourceStrings.GetString(-1403024674),
            ResourceStrings.GetString(-1403024672),
            ResourceStrings.GetString(-1403024757)
        };
        internal string[] GroupedAttributeNames = new string[]
        {
            ResourceStrings.GetString(-1403024749),
            ResourceStrings.GetString(-1403024707),
            ResourceStrings.GetString(-1403024829),
            ResourceStrings.GetString(-1403024797),
            ResourceStrings.GetString(-1403024896),
            ResourceStrings.GetString(-1403024860)
        };
        internal string[] IgnoredAttributeNames = new string[]
        {
            ResourceStrings.GetString(-1403024434),
            ResourceStrings.GetString(-1403024401),
            ResourceStrings.GetString(-1403024385),
            ResourceStrings.GetString(-1403023575),
            ResourceStrings.GetString(-1403024508),
            ResourceStrings.GetString(-1403024492),
            ResourceStrings.GetString(-1403024480),
            ResourceStrings.GetString(-1403024570),
            ResourceStrings.GetString(-1403024538),
            ResourceStrings.GetString(-1403024528),
            ResourceStrings.GetString(-1403024619)
        };

        public ADAttributes()
        {
            // Hashtable.Add throws ArgumentException on a repeated key, so no array may hold the
            // same name twice. Repeats across arrays are fine because each array fills its own
            // table.
            foreach (string item2 in PrimaryAttributeNames)
            {
                PrimaryAttributeSet.Add(item2, null);
            }
            foreach (string item3 in TertiaryAttributeNames)
            {
                TertiaryAttributeSet.Add(item3, null);
            }
            foreach (string item4 in SecondaryAttributeNames)
            {
                SecondaryAttributeSet.Add(item4, null);
            }
            foreach (string item5 in SingleAttributeNames)
            {
                SingleAttributeSet.Add(item5, null);
            }
            foreach (string item6 in IgnoredAttributeNames)
            {
                IgnoredAttributeSet.Add(item6, null);
            }
            // Group 1 has to exist before the two loops below. They cast it with as and would
            // throw NullReferenceException on a null entry.
            ComparisonGroups[0] = null;
            ComparisonGroups[1] = new ArrayList();

            foreach (string item1 in MultiValueAttributeNames)
            {
                MultiValueAttributeSet.Add(item1, null);
                (ComparisonGroups[1] as ArrayList).Add(item1);
            }
            // Grouped names join the multi-value names in group 1. The ArrayList accepts
            // duplicates, so a name present in both arrays would be stored twice without error.
            foreach (string item1 in GroupedAttributeNames)
            {
                GroupedAttributeSet.Add(item1, null);
                (ComparisonGroups[1] as ArrayList).Add(item1);
            }
            // The key uses the same resource id as the property that SetBinaryAttribute writes.
            AttributeSetters.Add(ResourceStrings.GetString(-1403024578), new AttributeSetter(SetBinaryAttribute));
        }

        /// <summary>
        /// Returns false when strProp is in any comparison group whose level is above the lower
        /// argument and at most the higher one; otherwise it returns true. For example,
        /// IsNeedCompare(2, 0, p) swaps to 0 and 2, then checks level 1 and level 2, which has no
        /// entry. It returns false if p is a multi-value or grouped name. Equal levels skip the
        /// loop and return true.
        /// </summary>
        public bool IsNeedCompare(int v1, int v2, string strProp)
        {
            // Ordering the pair lets the loop always run upward, whatever order the caller passes.
            if (v1 > v2)
            {
                int lowerLevel = v2;
                int higherLevel = v1;
                v2 = higherLevel;
                v1 = lowerLevel;
            }
            for (int i = v1 + 1; i <= v2; i++)
            {
                if (null != ComparisonGroups[i])
                {
                    if ((ComparisonGroups[i] as ArrayList).Contains(strProp))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        internal void SetBinaryAttribute(DirectoryEntry entry, string value)
        {
            // A null or empty value clears the property instead of storing an empty array.
            if (string.IsNullOrEmpty(value))
            {
                entry.Properties[ResourceStrings.GetString(-1403024578)].Value = null;
                return;
            }
            // Each byte comes from two hex characters in swapped order: the character at i + 1 is
            // the high digit and the one at i is the low digit. For "1A2B", the pairs become "A1"
            // and "B2", giving 0xA1 and 0xB2. An odd-length value makes Substring(i + 1, 1) read
            // past the end and throw ArgumentOutOfRangeException. A non-hex character makes
            // Convert.ToByte throw FormatException.
            byte[] array = new byte[value.Length / 2];
            int i = 0;
            while (i < value.Length)
            {
                array[i / 2] = Convert.ToByte(value.Substring(i + 1, 1) + value.Substring(i, 1), 16);
                i += 2;
            }
            entry.Properties[ResourceStrings.GetString(-1403024578)].Value = array;
        }
        /// <summary>
        /// Its signature matches SetBinaryAttribute, so that method can be stored as a value in
        /// AttributeSetters.
        /// </summary>
        private delegate void AttributeSetter(DirectoryEntry p0, string p1);
    }
}
