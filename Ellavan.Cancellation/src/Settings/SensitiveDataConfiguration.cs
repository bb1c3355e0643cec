// Lost class of Ellavan.Cancellation, written from its callers (Program, OracleAuditObjectFactory): the
// "SensitiveData" child of the collected actions, one child node per watched object with the attributes
// Schema, Name, Reads, Modifies, FailedReads and FailedModifies.
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Cancellation.Oracle.Builders;

namespace Ellavan.Cancellation.Settings
{
    internal class SensitiveDataConfiguration : IDisposable
    {
        private readonly IACNode node;

        internal SensitiveDataConfiguration(IACNode node)
        {
            this.node = node;
        }

        internal IEnumerable<SensitiveDataObject> GetSensitiveDataObjects()
        {
            if (node == null)
            {
                yield break;
            }
            foreach (var child in node.Children)
            {
                yield return new SensitiveDataObject(
                    child.GetAttributeString("Schema"),
                    child.GetAttributeString("Name"),
                    child.GetAttributeBool("Reads", false),
                    child.GetAttributeBool("Modifies", false),
                    child.GetAttributeBool("FailedReads", false),
                    child.GetAttributeBool("FailedModifies", false));
            }
        }

        public void Dispose()
        {
            ((IDisposable)node)?.Dispose();
        }
    }
}
