/*
 * Wraps the node that holds an account and password. It forces the node's name to ActiveStorage,
 * adds empty Account and Password attributes when they are missing, and then reads and writes both
 * as strings.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.UAVR.ConfigurationModel
{
    public class AuditArchiveCredentials : IACNodeCompatible, IDisposable

    {
        private IACNode credentialsNode;
        public const string ActiveStorage = "ActiveStorage";

        public AuditArchiveCredentials(IACNode node)
        {
            credentialsNode = node;
            // Runs on every construction, so wrapping a node changes it in place; the node must
            // not be null because its Name is read straight away.
            InitializeDefaults();
        }

        private void InitializeDefaults()
        {
            // The literal matches the ActiveStorage constant, so the two must be changed together.
            if (!credentialsNode.Name.Equals("ActiveStorage"))
            {
                credentialsNode.Name = "ActiveStorage";
            }

            if (credentialsNode.CheckAttribute("Account") == null)
            {
                credentialsNode.SetAttribute("Account", string.Empty);
            }

            if (credentialsNode.CheckAttribute("Password") == null)
            {
                credentialsNode.SetAttribute("Password", string.Empty);
            }
        }

        public string Account
        {
            get { return credentialsNode.GetAttributeString("Account"); }
            set { credentialsNode.SetAttribute("Account", value); }
        }

        public string Password
        {
            get { return credentialsNode.GetAttributeString("Password"); }
            set { credentialsNode.SetAttribute("Password", value); }
        }

        public IACNode GetNode()
        {
            return credentialsNode.CloneNode(true);
        }

        /// <summary>
        /// The wrapper owns the node it was given and disposes it, while GetNode hands out the
        /// separate result of CloneNode.
        /// </summary>
        public void Dispose()
        {
            if (credentialsNode != null)
            {
                credentialsNode.Dispose();
            }
        }
    }
}
