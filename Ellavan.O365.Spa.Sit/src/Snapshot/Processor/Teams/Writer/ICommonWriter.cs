/*
 * Writes the shared part of a teams report. Tenant and snapshot info are set as single objects,
 * while teams, principals and owners are pushed through their own disposable consumers.
 */
using System;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Entity.Common;
using Ellavan.Spa.Common.Consumer;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Writer
{
    interface ICommonWriter : IDisposable
    {

        void SetTenant(Tenant tenant);

        void SetSnapshotInfo(SnapshotInfo snapshotInfo);

        IDisposableConsumer<Team> GetTeamConsumer();

        IDisposableConsumer<TeamPrincipal> GetPrincipalConsumer();

        IDisposableConsumer<TeamOwner> GetTeamOwnerConsumer();
    }
}
