/*
 * Snapshot segment named SPO. It holds teams and principals keyed by int and a list of ownerships,
 * all created empty and exposed directly so that callers fill them.
 */
using System.Collections.Generic;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Snapshots.SharePointOnline.Model;

namespace Ellavan.O365.Teams.Snapshots.SharePointOnline.Model
{
    public class SPOSnapshot : SitSnapshot
    {
        private readonly Dictionary<int, Team> _teams;
        private readonly Dictionary<int, Principal> _principals;
        private readonly List<Ownership> _ownerships;

        public SPOSnapshot(Session session) : base(session)
        {
            _teams = new Dictionary<int, Team>();
            _principals = new Dictionary<int, Principal>();
            _ownerships = new List<Ownership>();
        }

        /// <summary>
        /// The same "SPO" string is the subfolder that SitSessionsStorage reads for this part of an
        /// item's session.
        /// </summary>
        public override string SegmentName => "SPO";

        public Dictionary<int, Team> Teams => _teams;

        public Dictionary<int, Principal> Principals => _principals;

        public List<Ownership> Ownerships => _ownerships;

        /// <summary>
        /// The document URL, the team's original id and e-mail, and the sensitivity label: the properties
        /// the SIT upload writes for this segment (132 SessionTablesUploader).
        /// </summary>
        public override IEnumerable<(string Name, string FriendlyName)> GetAllProperties()
        {
            // Tuple element names do not carry over: ("$URL", "$FolderPath") becomes Name "$URL"
            // and FriendlyName "$FolderPath" by position.
            yield return Document.URLProperty;
            yield return Team.OriginalIdProperty;
            yield return Team.EmailProperty;
            yield return Document.TaxonomiesProperty;
        }
    }
}
