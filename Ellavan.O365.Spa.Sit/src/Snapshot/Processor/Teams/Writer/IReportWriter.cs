/*
 * Disposable report writer that hands out the shared writer or a per-team writer by id.
 */
using System;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Writer
{
    interface IReportWriter : IDisposable
    {

        ICommonWriter GetCommonReportWriter();

        ITeamWriter GetTeamReportWriter(int teamId);
    }
}
