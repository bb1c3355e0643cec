// Written from its caller (126's SpoAclForeignKeyInfo describes, per ACL type, the relation it sets
// and the key columns of the reporting tables): the description the SharePoint Online form of
// AclForeignKeyInfo is built from. It is kept as given (Relations); the bulk importer reads only
// AclForeignKeyInfo's two lists of ACL types whose subject or template is a conf object, which this
// description does not name, so they stay empty (as 147's SpaAclForeignKeyInfo gives them).
using System;
using System.Collections.Generic;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
    /// <summary>An ACL type related to the ACL type whose entries it holds.</summary>
    public class AclRelation
    {
        public AclRelation(Enum subjectAclType, Enum templateAclType)
        {
            SubjectAclType = Convert.ToInt32(subjectAclType);
            TemplateAclType = Convert.ToInt32(templateAclType);
        }

        public int SubjectAclType { get; }

        public int TemplateAclType { get; }

        /// <summary>The key columns given after the relation was set.</summary>
        public IList<string> KeyColumns { get; } = new List<string>();
    }

    /// <summary>The reporting table of one ACL type: its extra columns and key columns.</summary>
    public class AclEntity
    {
        public AclEntity(Enum aclType)
        {
            AclType = Convert.ToInt32(aclType);
        }

        public int AclType { get; }

        public IList<string> Columns { get; } = new List<string>();

        public IList<string> KeyColumns { get; } = new List<string>();

        public AclEntity Column(string name)
        {
            Columns.Add(name);
            return this;
        }

        public AclEntity Key(params string[] columns)
        {
            foreach (var column in columns)
                KeyColumns.Add(column);
            return this;
        }
    }

    /// <summary>Collects the relations and tables an AclForeignKeyInfo is described by.</summary>
    public class AclForeignKeyInfoBuilder
    {
        private AclRelation current;

        public IList<AclRelation> Relations { get; } = new List<AclRelation>();

        public IList<AclEntity> Entities { get; } = new List<AclEntity>();

        public void Set(AclRelation relation)
        {
            current = relation ?? throw new ArgumentNullException(nameof(relation));
            Relations.Add(relation);
        }

        public AclEntity Entity(Enum aclType)
        {
            var entity = new AclEntity(aclType);
            Entities.Add(entity);
            return entity;
        }

        /// <summary>The key columns of the relation set last.</summary>
        public void Key(params string[] columns)
        {
            if (current == null)
                throw new InvalidOperationException("No relation has been set.");
            foreach (var column in columns)
                current.KeyColumns.Add(column);
        }
    }
}
