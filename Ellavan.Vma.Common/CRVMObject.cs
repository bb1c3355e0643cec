// Part of Ellavan.Vma.Common, missing from the tree and written from its callers (163's SnapshotReader,
// SitObjectsAnalyzer, SitObjectHandler): one object record of a VMA snapshot and its properties.
// The product's record layout is not in the tree; the one read here is the plainest that carries what
// the callers read: tab-separated fields "<type>\t<id>\t<path>" followed by "<name>=<value>" fields.
using System;
using System.Collections.Generic;

namespace Ellavan.Vma.Common
{
    public class CRVMObject
    {
        private readonly string m_line;

        /// <summary>The object's id (its key within its type); callers rewrite it in place.</summary>
        public string m_guid;

        /// <summary>The object's path; callers rewrite it in place.</summary>
        public string m_strObjectPath;

        public CRVMObject(string line)
        {
            m_line = line;
        }

        public string Type { get; private set; }

        public string Id => m_guid;

        public string Path => m_strObjectPath;

        public List<CRVMProp> Properties { get; } = new List<CRVMProp>();

        /// <summary>Set by FillFields when the record lacks its type or id.</summary>
        public bool IsFailedObject { get; private set; }

        /// <summary>
        /// Splits the record into its fields; a property field without '=' is taken as a name with an
        /// empty value.
        /// </summary>
        public void FillFields()
        {
            Properties.Clear();
            string[] fields = (m_line ?? string.Empty).Split('\t');
            Type = fields[0].Trim();
            m_guid = fields.Length > 1 ? fields[1] : null;
            m_strObjectPath = fields.Length > 2 ? fields[2] : m_guid;
            IsFailedObject = string.IsNullOrEmpty(Type) || string.IsNullOrEmpty(m_guid);
            for (int i = 3; i < fields.Length; i++)
            {
                int eq = fields[i].IndexOf('=');
                Properties.Add(eq < 0
                    ? new CRVMProp(fields[i], string.Empty)
                    : new CRVMProp(fields[i].Substring(0, eq), fields[i].Substring(eq + 1)));
            }
        }

        public override string ToString() => Type + ":" + m_guid;
    }

    public class CRVMProp
    {
        public CRVMProp(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }
    }
}
