/*
 * Serializable record for one changed setting: its change type, its name, and its current and
 * previous values, with both value lists starting empty.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.GroupPolicy
{
    [Serializable]    
    public class GPChangeDetails
    {
        public ChangeType ctChangeType;

        public string strName;

        public List<string> Value;
        public List<string> OldValue;

        public GPChangeDetails()
        {
            Value = new List<string>();
            OldValue = new List<string>();
        }

    }
}
