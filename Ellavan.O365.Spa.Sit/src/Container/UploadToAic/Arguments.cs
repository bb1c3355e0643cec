/*
 * Carries the inputs the UploadToAic task needs: the container task id passed to
 * ContainerTaskArguments, a database facade and a license manager, all fixed at construction.
 */
using System;
using Ellavan.Spa.Common.Sit.Database;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Container.UploadToAic
{
    class Arguments : ContainerTaskArguments
    {
        private readonly IDatabaseFacade databaseFacade;
        private readonly ILicenseManager licenseManager;

        public Arguments(Guid id, IDatabaseFacade database, ILicenseManager licenseManager)
        : base(id)
        {
            // The database facade is stored as given without a null check. The license manager, by
            // contrast, first goes through Throw.IfNullElseReturn under its parameter name.
            this.databaseFacade = database;
            this.licenseManager = Throw.IfNullElseReturn(licenseManager, "licenseManager");
        }

        public IDatabaseFacade DatabaseFacade => databaseFacade;
        public ILicenseManager LicenseManager => licenseManager;
    }
}
