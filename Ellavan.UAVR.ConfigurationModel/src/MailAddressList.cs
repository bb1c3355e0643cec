/*
 * Keeps a list node whose children are mail recipients. Add copies an address in through its
 * GetNode and Clear removes each child. Enumeration wraps each child in a new MailAddress, whose
 * constructor fills in a missing Enabled or Address attribute on that child.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ellavan.AuditCore;

namespace Ellavan.UAVR.ConfigurationModel
{
    public class MailAddressList : IEnumerable<MailAddress>, IACNodeCompatible, IDisposable

    {
        private readonly IACNode listNode;

        public MailAddressList(IACNode node)
        {
            listNode = node;
        }

        public void Add(MailAddress address)
        {
            // The node from GetNode is disposed once AddChild returns; the MailAddress passed in
            // keeps its own node.
            using (var node = address.GetNode())
            {
                listNode.AddChild(node);
            }
        }

        public void Clear()
        {
            // Works from the last index toward zero so that no removal shifts a child not yet
            // removed; on an empty list the loop does not run.
            for (var count = listNode.GetChildCount(); count > 0; count--)
            {
                listNode.RemoveChildByIndex(count - 1);
            }
        }

        public IEnumerator<MailAddress> GetEnumerator()
        {
            return new NodeEnumerator<MailAddress>(listNode.ChildrenDict.Values.GetEnumerator(),
                new CreationPolicy<MailAddress>(node => new MailAddress(node)));
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IACNode GetNode()
        {
            return listNode.CloneNode(true);
        }

        public void Dispose()
        {
            if (listNode != null)
            {
                listNode.Dispose();
            }
        }
    }
}
