// Missing from the tree (017 names it AuditDataModel.Change); written from its callers (011
// ChangeBuilder, 017 GroupPolicyChangeBuilder and GpChange): one changed object of a snapshot
// comparison, with its property changes.
using System.Collections.Generic;

namespace Ellavan.ADA.AuditDataModel
{
    public class Change
    {
        private readonly List<ChangeDetail> _changeDetails = new List<ChangeDetail>();
        private readonly List<ChangeObjectProperty> _objectProperties = new List<ChangeObjectProperty>();

        public ChangeType What { get; set; }

        public string ObjectPath { get; set; }

        public string ObjectType { get; set; }

        public string Name { get; set; }

        public List<ChangeDetail> ChangeDetails => _changeDetails;

        public List<ChangeObjectProperty> ObjectProperties => _objectProperties;
    }
}
