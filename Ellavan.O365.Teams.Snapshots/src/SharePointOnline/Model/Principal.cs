/*
 * Immutable model of a principal, holding its name, its e-mail and two integer type values stored
 * as given.
 */
using System;
using System.Diagnostics;

namespace Ellavan.O365.Teams.Snapshots.SharePointOnline.Model
{
    [DebuggerDisplay("{Name}")]
    public class Principal : TeamsObject
    {
        private readonly string _name;
        private readonly string _email;
        private readonly int _type;
        private readonly int _wellKnown;

        public Principal(Guid objectId, string name, string email, int type, int wellKnownType) : base(objectId)
        {
            _name = name;
            _email = email;
            _type = type;
            _wellKnown = wellKnownType;
        }

        public string Name => _name;

        public string Email => _email;

        /// <summary>
        /// Uses the e-mail when present and the name otherwise; for example, an empty e-mail and
        /// the name Members give Members.
        /// </summary>
        public string CalculatedPath => string.IsNullOrEmpty(Email) ? Name : Email;

        public int Type => _type;

        public int WellKnownType => _wellKnown;
    }
}
