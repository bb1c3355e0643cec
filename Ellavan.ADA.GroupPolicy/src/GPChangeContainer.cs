/*
 * Serializable holder for one changed path within a policy, carrying its change type, column
 * headers and per-setting details.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.GroupPolicy
{
    [Serializable]
    public class GPChangeContainer
    {
        public ChangeType ctChangeType;
        public String Path;
        public List<GPChangeDetails> arrGPChangeDetails;
        public List<string> Headers;

        /// <summary>
        /// Both lists start empty rather than null.
        /// </summary>
        public GPChangeContainer()
        {
            arrGPChangeDetails = new List<GPChangeDetails>();
            Headers = new List<string>();
        }
    }
}
