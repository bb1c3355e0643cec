// Missing from the tree (017 names it AuditDataModel.Change); written from its callers (011
// ChangeBuilder, 017 GroupPolicyChangeBuilder and GpChange): one changed object of a snapshot
// comparison, with its property changes. 017 hands its GpChange items on as IChange (the policy
// change items of GroupPolicyObjectChange), so it is one.
using System;
using System.Collections.Generic;

namespace Ellavan.ADA.AuditDataModel
{
    public class Change : IChange
    {
        private readonly List<Subject> _subjects = new List<Subject>();
        private readonly List<ChangeDetail> _changeDetails = new List<ChangeDetail>();
        private readonly List<ChangeObjectProperty> _objectProperties = new List<ChangeObjectProperty>();

        public ChangeType What { get; set; }

        public string ObjectPath { get; set; }

        public string ObjectType { get; set; }

        public string Name { get; set; }

        public List<ChangeDetail> ChangeDetails => _changeDetails;

        public List<ChangeObjectProperty> ObjectProperties => _objectProperties;

        public IList<Subject> Subjects => _subjects;

        /// <summary>A snapshot comparison knows no more subjects than those set on the change.</summary>
        public IList<Subject> ConstructedSubjects => new List<Subject>(_subjects);

        public Guid MembershipGuid { get; set; }

        public Guid ObjectMembershipGuid { get; set; }

        public DateTime ModificationTime { get; set; }

        public Guid DuplicateId { get; set; }

        public string ItemName { get; set; }

        public IChange Clone()
        {
            return (Change)MemberwiseClone();
        }
    }
}
