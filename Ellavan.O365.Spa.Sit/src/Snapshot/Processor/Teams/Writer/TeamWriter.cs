/*
 * Hands out consumers for one team's effective permissions, Teams objects and shared-by records.
 * Each is built by Helper from the matching TeamPath file, the entity's CSV converter and its
 * header. Every call creates a new consumer and keeps no reference to it, so the caller owns it
 * and must dispose it.
 */
using System;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Entity.Team;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Sit.Snapshot.Writer;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Writer
{
    class TeamWriter : ITeamWriter
    {
        private readonly TeamPath teamPath;
        private bool disposed;

        public TeamWriter(TeamPath teamPath)
        {
            this.teamPath = Throw.IfNullElseReturn(teamPath, nameof(teamPath));
        }

        /// <summary>
        /// Only marks the writer disposed; consumers already handed out are not touched here.
        /// </summary>
        public void Dispose()
        {
            disposed = true;
        }

        void ThrowIfDisposed()
        {
            // The exception carries a null object name.
            if (disposed) throw new ObjectDisposedException(null);
        }

        public IDisposableConsumer<EffectivePrincipalPermission> GetEffectivePrincipalPermissionConsumer()
        {
            ThrowIfDisposed();


            // Calling this twice yields two separate consumers over the same file path.
            var consumer = Helper.GetDisposableConsumerWithHeader<EffectivePrincipalPermission>(teamPath.EffectivePrincipalPermission, EffectivePrincipalPermission.ConvertToCsv, EffectivePrincipalPermission.Header);
            return consumer;
        }

        public IDisposableConsumer<TeamsObject> GetTeamsObjectConsumer()
        {
            ThrowIfDisposed();


            var consumer = Helper.GetDisposableConsumerWithHeader<TeamsObject>(teamPath.TeamsObject, TeamsObject.ConvertToCsv, TeamsObject.Header);
            return consumer;
        }

        public IDisposableConsumer<TeamObjectSharedBy> GetTeamObjectSharedByConsumer()
        {
            ThrowIfDisposed();


            var consumer = Helper.GetDisposableConsumerWithHeader<TeamObjectSharedBy>(teamPath.TeamObjectSharedBy, TeamObjectSharedBy.ConvertToCsv, TeamObjectSharedBy.Header);
            return consumer;
        }
    }
}
