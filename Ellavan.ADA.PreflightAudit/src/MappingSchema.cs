/*
 * Holds a schema as a list of rules, each pairing a name with a SchemaSyntax flag that marks it as
 * a node, an attribute or both.
 */
using System.Collections.ObjectModel;
using Ellavan.AuditCore;
using Ellavan.Common;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.Messaging;
using Ellavan.Common.Security;
using Ellavan.Common.Services;
using Ellavan.ADA.Common;

namespace Ellavan.ADA.PreflightAudit
{
    internal class MappingSchema
    {
        /// <summary>
        /// Name of the node that carries the missing settings back to the caller.
        /// </summary>
        internal const string DefaultName = "Configuration";

        /// <summary>
        /// The reference never changes; callers add or remove rules through Rules, which returns
        /// this same collection.
        /// </summary>
        private readonly Collection<Rule> rules = new Collection<Rule>();

        public MappingSchema() { }

        public Collection<Rule> Rules
        {
            get
            {
                return rules;
            }
        }

    }

    internal class Rule
    {
        private string name;
        /// <summary>
        /// SchemaSyntax is a flags enum, so Node | Attribute is also a valid value.
        /// </summary>
        private SchemaSyntax syntax;

        public string Name
        {
            get { return name; }
            set { this.name = value; }
        }

        public SchemaSyntax Syntax
        {
            get { return syntax; }
            set { this.syntax = value; }
        }
    }
}
