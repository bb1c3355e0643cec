/*
 * Carries the result of processing one team: two outcome flags, its id, Azure AD id, url, name and
 * email, plus the item objects, effective principal permissions and shared-by pairs gathered for
 * it. All fields are read-only after construction and are only exposed through matching
 * properties.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Entity
{
    using System.Collections.Generic;

    using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
    using Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Entity.Team;

    internal class TeamReportInfo
    {
        /// <summary>
        /// The two flags are set independently; nothing here ties IsFailed to IsProcessed.
        /// </summary>
        private readonly bool isProcessed;
        private readonly bool isFailed;
        private readonly int teamId;
        private readonly string teamAadId;
        private readonly string teamUrl;
        private readonly string teamName;
        private readonly string teamEmail;
        /// <summary>
        /// Sequences are kept exactly as passed, with no copy, so a lazy sequence is re-enumerated
        /// on every read of its property.
        /// </summary>
        private readonly IEnumerable<TeamsObject> teamsObjects;
        private readonly IEnumerable<EffectivePrincipalPermission> permissions;
        private readonly IEnumerable<TeamObjectSharedBy> teamObjectSharedBy;

        /// <summary>
        /// Callers passing positionally must follow this parameter order, which differs from the
        /// order fields are assigned below; several adjacent string parameters would swap silently.
        /// </summary>
        public TeamReportInfo(
            bool isProcessed,
            bool isFailed,
            int teamId,
            string teamAadId,
            string teamUrl,
            string teamName,
            string teamEmail,
            IEnumerable<TeamsObject> teamObjects,
            IEnumerable<EffectivePrincipalPermission> permissions,
            IEnumerable<TeamObjectSharedBy> teamObjectSharedBy)
        {
            this.isProcessed = isProcessed;
            this.isFailed = isFailed;
            this.teamId = teamId;
            this.teamsObjects = teamObjects;
            this.permissions = permissions;
            this.teamObjectSharedBy = teamObjectSharedBy;
            this.teamEmail = teamEmail;
            this.teamAadId = teamAadId;
            this.teamUrl = teamUrl;
            this.teamName = teamName;
        }

        public bool IsProcessed => this.isProcessed;
        public bool IsFailed => this.isFailed;
        public int TeamId => this.teamId;
        public string TeamAadId => this.teamAadId;
        public string TeamUrl => this.teamUrl;
        public string TeamName => this.teamName;
        public string TeamEmail => this.teamEmail;
        /// <summary>
        /// Exposed as Objects although the field and constructor parameter use the teams prefix.
        /// </summary>
        public IEnumerable<TeamsObject> Objects => this.teamsObjects;
        public IEnumerable<EffectivePrincipalPermission> Permissions => this.permissions;
        public IEnumerable<TeamObjectSharedBy> SharedBy => this.teamObjectSharedBy;
    }
}
