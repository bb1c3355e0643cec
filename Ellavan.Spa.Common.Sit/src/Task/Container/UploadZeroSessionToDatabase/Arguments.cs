/*
 * Carries the container id and the database facade that the zero-session-to-database upload needs.
 * Both are set once in the constructor and exposed read-only.
 */
using System;

using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Sit.Catalog.Session;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;

namespace Ellavan.Spa.Common.Sit.Task.Container.UploadZeroSessionToDatabase
{
    #region Arguments

    internal class Arguments : ContainerTaskArguments
    {
        #region Data

        private readonly Ellavan.Spa.Common.Sit.Database.IDatabaseFacade databaseFacade;

        #endregion

        #region Ctor

        public Arguments(Guid containerId, Ellavan.Spa.Common.Sit.Database.IDatabaseFacade databaseFacade) : base(containerId)
        {
            this.databaseFacade = databaseFacade;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the facade exactly as passed to the constructor; no check is made for null.
        /// </summary>
        public Ellavan.Spa.Common.Sit.Database.IDatabaseFacade DatabaseFacade => databaseFacade;

        #endregion
    }

    #endregion
}
