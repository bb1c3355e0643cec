/*
 * Wraps one mail recipient node, adding a disabled Enabled flag and an empty Address when either
 * attribute is missing, then exposes both as properties. Unlike the archive wrappers, it leaves
 * the node's name unchanged.
 */
using System;
using System.Security;
using Ellavan.AuditCore;

namespace Ellavan.UAVR.ConfigurationModel
{
    public class MailAddress : IACNodeCompatible, IDisposable
    {
        private readonly IACNode addressNode;

        public MailAddress(IACNode node)
        {
            addressNode = node;
            // Defaults are written into the node itself on construction, so even reading an
            // address through a new wrapper can add attributes.
            InitializeDefaults();
        }

        private void InitializeDefaults()
        {
            if (addressNode.CheckAttribute("Enabled") == null)
            {
                addressNode.SetAttribute("Enabled", false);
            }

            if (addressNode.CheckAttribute("Address") == null)
            {
                addressNode.SetAttribute("Address", string.Empty);
            }
        }

        public bool Enabled
        {
            get { return addressNode.GetAttributeBool("Enabled"); }
            set { addressNode.SetAttribute("Enabled", value); }
        }

        public string Address
        {
            get { return addressNode.GetAttributeString("Address"); }
            set { addressNode.SetAttribute("Address", value); }
        }

        public IACNode GetNode()
        {
            return addressNode.CloneNode(true);
        }

        /// <summary>
        /// Owns the node given to the constructor and disposes it.
        /// </summary>
        public void Dispose()
        {
            if (addressNode != null)
            {
                addressNode.Dispose();
            }
        }
    }
}
