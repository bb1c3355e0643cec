/*
 * Holds a list of wildcard patterns, read as keys from a data reader or left empty, and tests
 * strings against them.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common.EllaVanLists.Advanced.Prop;

namespace Ellavan.ADA.Common.EllavanLists
{
    public class OmitContainer
    {
        public OmitContainer()
        {
            m_data = new List<string>();
        }

        public OmitContainer(IDataReader dataReader, bool readCommentedRows)
        {
            m_dataReader = dataReader;
            m_data = dataReader.GetKeysOnly(readCommentedRows);
        }

        private static readonly string m_firstRow = "UnOmit";
        private static readonly string m_delimeterOfRows = "=";
        private IDataReader m_dataReader;
        private List<string> m_data;

        public List<string> Properties
        {
            // Returns the stored list itself, so changes made through it affect IsOmit.
            get { return m_data; }
        }

        /// <summary>
        /// Check the if the string value is in wildcards (omit lists) 
        /// </summary>
        public virtual bool IsOmit(string s)
        {
            string wildcard;
            bool isOmit = false;
            // Returns true at the first pattern that AD_Utils.IsInWildcards accepts; an empty list
            // gives false.
            foreach (string o in m_data)
            {
                wildcard = o;
                if (AD_Utils.IsInWildcards(s, wildcard))
                {
                    isOmit = true;
                    break;
                }
            }

            return isOmit;
        }
    }
}
