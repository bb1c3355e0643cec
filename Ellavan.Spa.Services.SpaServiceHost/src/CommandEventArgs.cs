using System;

using Ellavan.AuditCore;

namespace Ellavan.Spa.Services.SpaServiceHost
{
    /// <summary>
    /// Represents event arguments which can be passed to events that uses tree command.
    /// </summary>
    internal class CommandEventArgs : EventArgs
    {
        private readonly IACNode node;

        public CommandEventArgs(IACNode node)
        {
            // Rejecting null here means handlers can read Node without a null check.
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            this.node = node;
        }

        /// <summary>
        /// Return acnode.
        /// </summary>
        public IACNode Node
        {
            get
            {
                return this.node;
            }
        }
    }
}
