/*
 * Creates the on-disk folders for a Teams report and hands out writers for the common data and for
 * each team, using paths from the team path resolver. A one-time initialization creates the common
 * folder and, in clean mode, writes the version file. It runs through the initializer on the first
 * writer request or on Dispose. Each team writer request also prepares that team's folder before
 * building the writer.
 */
using System;
using System.IO;
using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Initializer;
using Ellavan.Spa.Common.Sit.Snapshot.Writer;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Writer
{
    internal class TeamsReportWriter : IReportWriter
    {
        /// <summary>
        /// Chains to the private constructor, which sets up the initializer.
        /// </summary>
        public TeamsReportWriter(ITeamPathResolver teamPathResolver, bool createCleanFolder) : this()
        {
            this.teamPathResolver = Throw.IfNullElseReturn(teamPathResolver, nameof(teamPathResolver));
            this.createCleanFolder = createCleanFolder;
        }

        private TeamsReportWriter()
        {
            initializer = new DoubleLockInitializer(Initialize);
        }

        public ICommonWriter GetCommonReportWriter()
        {
            throwIfDisposed();
            initialize();
            return new TeamsCommonWriter(teamPathResolver.GetCommonPath());
        }

        public ITeamWriter GetTeamReportWriter(int teamId)
        {
            throwIfDisposed();
            initialize();
            // This runs on every request, so in clean mode a second request for the same team id
            // throws, because its folder then already exists.
            initTeamFolder(teamId);
            return new TeamWriter(teamPathResolver.GetTeamPath(teamId));
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            // Initialization runs even when no writer was ever requested, so the common folder and
            // version file exist after disposal.
            initialize();
            disposed = true;
        }

        private void throwIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(null);
            }
        }

        /// <summary>
        /// initialize triggers the initializer, which was given Initialize as the work to run; the
        /// two names differ only by case.
        /// </summary>
        private void initialize()
        {
            initializer.Initialize();
        }

        private void Initialize()
        {
            initCommonFolder();
            writeVersion();
        }

        private void initCommonFolder()
        {
            string commonFolder = teamPathResolver.GetCommonFolder();

            if (Directory.Exists(commonFolder))
            {
                // Clean mode refuses an existing folder instead of reusing it; otherwise an
                // existing folder is kept as is and written into.
                if (createCleanFolder)
                {
                    throw new InvalidOperationException("'" + commonFolder + "' common directory already exist.");
                }
            }
            else
            {
                Directory.CreateDirectory(commonFolder);
            }
        }

        private void initTeamFolder(int id)
        {
            string teamFolder = teamPathResolver.GetTeamFolder(id);

            if (Directory.Exists(teamFolder))
            {
                if (createCleanFolder)
                {
                    throw new InvalidOperationException("'" + teamFolder + "' team directory already exist.");
                }
            }
            else
            {
                Directory.CreateDirectory(teamFolder);
            }
        }

        private void writeVersion()
        {
            // The version file is written only in clean mode, where the common folder has just
            // been created.
            if (createCleanFolder)
            {
                using (var consumer = Helper.GetDisposableConsumer<Version>(teamPathResolver.GetCommonPath().Version,
                    CsvConverter.ToCsv))
                {
                    consumer.Put(TeamsReportConstants.Version);
                }
            }
        }

        private readonly IInitializer initializer;
        private readonly ITeamPathResolver teamPathResolver;
        private readonly bool createCleanFolder;
        private bool disposed;
    }
}
