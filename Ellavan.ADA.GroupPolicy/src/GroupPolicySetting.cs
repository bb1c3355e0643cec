/*
 * Setting node of the group policy item tree that carries a row of string values and passes itself
 * to a processor's ProcessNode.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.GroupPolicy
{
    public class GroupPolicySetting : GroupPolicyItem
    {
        /// <summary>
        /// Starts as an empty list, so Values is non-null unless a caller assigns null.
        /// </summary>
        private List<string> _values = new List<string>();
        
        /// <remarks>First column is table header, rest are values of the rows</remarks>
        public List<string> Values
        {
            get { return _values; }
            set { _values = value; }
        }

        public GroupPolicySetting()
        {            
        }

        public GroupPolicySetting(GroupPolicyItem parent)
            : base(parent)
        {            
        }

        public override void ProcessNode(GroupPolicyItemsProcessor processor)
        {            
            processor.ProcessNode(this);
        }
    }
}
