/*
 * Lists and removes GPO snapshot directories under one path while running under an impersonator.
 * Snapshot discovery is handed to a SnapshotInformationManager built for the GPO name part. Both
 * public methods check that the path exists inside the impersonated call and do nothing otherwise.
 * Retention recursively deletes each snapshot directory older than the given date.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using Ellavan.ADA.Common.EventFileEngine;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Common.Resources;
using Ellavan.Common.Services.Impersonation;
using Ellavan.Common.Services.IO;

namespace Ellavan.ADA.Common.Repository
{
    public class GroupPolicyRepository
    {
        #region Fields
        private readonly IImpersonator impersonator;
        private ISnapshotInformationManager snapshotInformationManager;
        private string path;
        #endregion// Fields

        #region Constructor
        public GroupPolicyRepository(string directory, IImpersonator impersonator)
        {
            Path = directory;
            snapshotInformationManager = new SnapshotInformationManager(directory, UntranslatableRes.PartOfName_GPO, SnapshotType.Directory, true);
            
            this.impersonator = impersonator;                
        }
        #endregion// Constructor

        #region Public Methods
        public Collection<SnapshotInformation> GetActiveDirectorySnapshots()
        {
            var list = new Collection<SnapshotInformation>();

            // The list is filled inside the callback, so it stays empty when the path is missing.
            ImpersonatorInvoker.TryImpersonate(() =>
                {
                    if (Directory.Exists(Path))
                    {
                        list.AddRange(snapshotInformationManager.Snapshots);
                    }
                }, impersonator);

            return list;
        }
        public void DoRetention(DateTime retentionDate)
        {
            SnapshotInformation snapShot = null;
            ImpersonatorInvoker.TryImpersonate(() =>
            {
                if (Directory.Exists(Path))
                {
                    foreach (SnapshotInformation currentSnapshot in snapshotInformationManager.Snapshots)
                    {
                        // The cut-off is converted to UTC before comparing. For example, a
                        // Local-kind date of 10:00 at UTC+2 is compared as 08:00 UTC. Snapshots at
                        // exactly the cut-off are kept.
                        if (currentSnapshot.TimeOfSnapshot < retentionDate.ToUniversalTime())
                        {
                            snapShot = currentSnapshot;

                            // The snapshot's Name is used as the path to remove.
                            string pathToDelete = snapShot.Name;
                            bool recursive = true;
                            FileHelper.DeleteDirectorySafe(pathToDelete, recursive);
                        }
                    }
                }
            }, impersonator);
        }
        #endregion// Public Methods

        #region Embedded Path
        public string Path
        {
            get { return path; }
            private set { path = value; }
        }
        #endregion// Embedded Path

    }// class GroupPolicyRepository
}
