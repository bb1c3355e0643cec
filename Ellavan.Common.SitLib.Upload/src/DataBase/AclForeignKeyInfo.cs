/*
 * Holds two lists of ACL type ids and, optionally, a builder filled by a callback. The list
 * constructor copies the caller's sequences. The callback constructor first chains to it with
 * empty arrays, so its lists stay empty and only it sets Description.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
    public class AclForeignKeyInfo
    {
        private List<int> _aclTypesWithConfObjectFkInInSubject = new List<int>();
        private List<int> _aclTypesWithConfObjectFkInInTemplateType = new List<int>();

        public AclForeignKeyInfo(IEnumerable<int> aclTypesWithConfObjectFkInInSubject,
            IEnumerable<int> aclTypesWithConfObjectFkInInTemplateType)
        {
            // Copying means later changes to the caller's sequences do not show here. A null
            // sequence makes the List constructor throw ArgumentNullException.
            _aclTypesWithConfObjectFkInInSubject = new List<int>(aclTypesWithConfObjectFkInInSubject);
            _aclTypesWithConfObjectFkInInTemplateType = new List<int>(aclTypesWithConfObjectFkInInTemplateType);
        }

        /// <summary>
        /// The SharePoint Online form (126): the relations and tables of the ACL types, described
        /// by the callback and kept in Description; the conf-object lists stay empty.
        /// </summary>
        public AclForeignKeyInfo(Action<AclForeignKeyInfoBuilder> describe)
            : this(new int[0], new int[0])
        {
            Description = new AclForeignKeyInfoBuilder();
            // A null callback leaves the builder new and unfilled rather than throwing.
            describe?.Invoke(Description);
        }

        /// <summary>
        /// Stays null when the list constructor was used.
        /// </summary>
        public AclForeignKeyInfoBuilder Description { get; }

        public ICollection<int> AclTypesWithConfObjectFkInInSubject
        {
            // The wrapper is read-only, so Add or Remove through ICollection throws
            // NotSupportedException.
            get { return _aclTypesWithConfObjectFkInInSubject.AsReadOnly(); }
        }

        public ICollection<int> AclTypesWithConfObjectFkInInTemplateType
        {
            get { return _aclTypesWithConfObjectFkInInTemplateType.AsReadOnly(); }
        }
    }
}
