/*
 * Streams Exchange admin audit log events from the audit archive, starting from the last run's
 * saved file. It then records a resume point in the collector settings. GetEntries is a lazy
 * iterator: nothing is read until it is enumerated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ellavan.ADA.Common.EventAnalysis;
using Ellavan.ADA.Common.EventFileEngine;
using Ellavan.ADA.Common.Exchange2010;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Utils;

namespace Ellavan.ADA.Common.AAL
{
    public class ConfigurationBasedAdminAuditLoggingManager : IAdminAuditLoggingManager
    {
        private readonly ActiveDirectoryCommonSettings _settings;
        private readonly CollectorSettings _collectorSettings;

        public ConfigurationBasedAdminAuditLoggingManager( ActiveDirectoryCommonSettings settings, CollectorSettings collectorSettings )
        {
            _settings = settings;
            _collectorSettings = collectorSettings;
        }

        /// <summary>
        /// The LastSavedAALFiles update at the end runs only if the caller enumerates all the way
        /// through. Stopping early leaves the saved files unchanged.
        /// </summary>
        public  IEnumerable<AALResult._Event> GetEntries()
        {
            AALEventManager eventManager = new AALEventManager(_settings.ScopeSettings.Name, RepositoryHelper.ConstructStaPath( _settings.CommonSettings.AuditArchive ));

            DateTime lastFileTimeWritten = GetSavedAALFilesMaxTimeWritten( _collectorSettings.LastSavedAALFiles );
            DateTime timeLastRegistered;
            // If no file is saved, the start time is the snapshot time. With no snapshot either,
            // it is 72 hours before now.
            if (lastFileTimeWritten == DateTime.MinValue)
            {
                if( _collectorSettings.TimeOfSnapshot == DateTime.MinValue )    //  Means that snapshot was not taken. For backward compatibility
                {
                    timeLastRegistered = DateTime.UtcNow.AddHours( -72 );    // default value: last 72 hours
                }
                else
                {
                    timeLastRegistered = _collectorSettings.TimeOfSnapshot;     // for new snapshots: do not process events generated before snapshot
                }
            }
            else
            {
                timeLastRegistered = lastFileTimeWritten;
            }

            // The files list is searched from the chosen start time up to DateTime.MaxValue.
            List<string> files = eventManager.GetFilesByTimeWritten( timeLastRegistered, DateTime.MaxValue, true );
            AALFileConverter converter = new AALFileConverter();
            if (CollectionHelpers.HasItems(files))
            {
                EllaVanEventFile firstFile = null; //used to properly define FirstAAlFile   
                foreach (var fileName in files)
                {
                    EllaVanEventFile tmpFirstFile = converter.ConvertToEllaVanFile(fileName);
                    // A file that cannot be converted is skipped and cannot become the saved file.
                    if (tmpFirstFile == null)
                        continue;

                    foreach (var _event in AALEventManager.ReadEvents(tmpFirstFile))
                    {
                        yield return _event;
                    }

                    // The first file in list order that converts is kept.
                    if (firstFile == null)
                        firstFile = tmpFirstFile;
                }
                if (firstFile != null)
                {
                    // The previous entries are replaced by a single server entry that holds only
                    // firstFile. Its TimeWritten becomes the next run's start time.
                    _collectorSettings.LastSavedAALFiles.Clear();
                    var server = new EllaVanFileByServer( firstFile.ComputerName );
                    server.files.Add( firstFile );
                    _collectorSettings.LastSavedAALFiles.Add( server );
                }
            }
        }

        /// <summary>
        /// Returns the greatest TimeWritten across all files of all servers. It returns
        /// DateTime.MinValue when the list is empty, which GetEntries treats as "nothing saved".
        /// </summary>
        private DateTime GetSavedAALFilesMaxTimeWritten( IList<EllaVanFileByServer> serversWithFiles )
        {
            DateTime result = DateTime.MinValue;

            foreach( var server in serversWithFiles )
            {
                foreach( EllaVanEventFile file in server.files )
                {
                    if (result < file.TimeWritten)
                        result = file.TimeWritten;
                }
            }

            return result;
        }
    }
}
