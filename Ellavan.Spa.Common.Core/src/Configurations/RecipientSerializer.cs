/*
 * Maps a Recipient to and from a configuration node. The email goes to the Value attribute and the
 * enabled flag to the Enabled attribute of the email item. Serialize writes both attributes onto
 * an existing node, and Deserialize builds a new Recipient from them. Both methods reject null
 * arguments.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;
using Ellavan.Spa.Common.Core.Configurations.Nodes;

namespace Ellavan.Spa.Common.Core.Configurations
{
    public class RecipientSerializer
    {
        public void Serialize(IACNode dest, Recipient source)
        {
            if (dest == null)
            {
                throw new ArgumentNullException("dest");
            }
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            // These are the same attribute constants that Deserialize reads, so a round trip
            // preserves both email and enabled.
            dest.SetAttribute(ManagedObjects.Item.Emails.Item.Value, source.Email);
            dest.SetAttribute(ManagedObjects.Item.Emails.Item.Enabled, source.Enabled);
        }

        public Recipient Deserialize(IACNode source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            Recipient recipient = new Recipient();
            recipient.Email = source.GetAttributeString(ManagedObjects.Item.Emails.Item.Value);
            recipient.Enabled = source.GetAttributeBool(ManagedObjects.Item.Emails.Item.Enabled);
            return recipient;
        }
    }
}
