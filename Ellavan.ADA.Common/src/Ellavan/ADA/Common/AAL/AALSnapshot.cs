/*
 * Collects Exchange admin audit log events through PowerShell and stores each batch as an XML file
 * in the domain's AAL folder, with the time range and server encoded in the file name.
 * SaveSnapshot drives the work. It first makes sure each server has some boundary file, writing an
 * empty placeholder when none exists. Then, for each server, it takes a machine-wide named mutex,
 * reads the newest stored time from the file names and calls GetSnapshot. GetSnapshot fetches
 * events in growing batches until it reaches the stored boundary or the buffer runs dry, trims
 * events outside the window, corrects caller names and writes the new file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.IO;

using Ellavan.Auditing;
using Ellavan.ADA.Common.EventFileEngine;
using Ellavan.ADA.Common.Configurations;
using Ellavan.ADA.Common.Properties;
using Ellavan.ADA.Common.Exchange2010;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.ADA.Common.Services;

namespace Ellavan.ADA.Common.AAL
{
    public class AALSnapshot
    {
        private readonly CTaskInfo TaskInfo;
        private readonly ErrorHandlers.AalErrorsLoggerAdapter aalErrorsLoggerAdapter;

        public AALSnapshot(CTaskInfo TaskInfo, Ellavan.ADA.Common.ErrorHandlers.AalErrorsLoggerAdapter aalErrorsLoggerAdapter)
        {
            this.TaskInfo = TaskInfo;
            this.aalErrorsLoggerAdapter = aalErrorsLoggerAdapter;
        }

        /// <summary>
        /// Returns time of the first event.
        /// </summary>
        /// <param name="serverName">Server name. Sets string.Empty if you don't need it to influence on the search results.</param>
        private DateTime GetTimeOfTheBoundaryEvent(string serverName)
        {
            // Passing true, false returns the latest end time found in any matching file name, not
            // the earliest start time; see the three-argument overload.
            return GetTimeOfTheBoundaryEvent(serverName, true, false);
        }

        private bool GetTimeOfTheLastEvent(ref DateTime timeLastEvent)
        {
            // Only files holding at least one event count here, so empty placeholder files written
            // by GetAndValidateBoundaryEvent are ignored. When no such file exists, the ref value
            // is left unchanged and false is returned.
            DateTime timeLastEventReal = GetTimeOfTheBoundaryEvent(string.Empty, true, true);
            if (timeLastEventReal != DateTime.MinValue)
                timeLastEvent = timeLastEventReal;
            return (timeLastEventReal != DateTime.MinValue);
        }

        /// <summary>
        /// Returns time of first or last event, depending on bReturnTimeOfTheFirstEvent value.
        /// </summary>
        /// <param name="strServerName">Server name. Sets string.Empty if you don't need it to influence on the search results.</param>
        /// <param name="bReturnTimeOfTheFirstEvent">If true returns time of the first event. If false returns time of the last event </param>
        private DateTime GetTimeOfTheBoundaryEvent(string strServerName, bool bReturnTimeOfTheFirstEvent, bool bLastEventShouldHaveNonZeroEvents)
        {
            // The start value is the neutral element for the comparison below: MinValue when
            // searching for the largest end time, MaxValue when searching for the smallest start
            // time. In the mode used by callers here (first-event flag true), getting MinValue
            // back means no matching file was found or the forest check failed.
            DateTime dtBoundaryTime = bReturnTimeOfTheFirstEvent ? DateTime.MinValue : DateTime.MaxValue;

            if (!Singleton<DomainConfiguration>.Instance.CheckForestName(TaskInfo.DomainName))
                return dtBoundaryTime;

            // Only the top level of the AAL folder is searched, and only files with the XML
            // extension; the file name alone supplies start, end, server and write time.
            string[] aFiles = Directory.GetFiles(AALRepositoryManager.GetAALFolder(this.TaskInfo.DomainName, this.TaskInfo.SavePath), string.Format(CultureInfo.InvariantCulture, @"*{0}", CAuditFileConst.FILE_EXT_Xml), SearchOption.TopDirectoryOnly);
            for (int i = 0; i <aFiles.Length; i++)
            {
                string strFileName = Path.GetFileNameWithoutExtension(aFiles[i]);
                DateTime dtMin = DateTime.MinValue;
                DateTime dtMax = DateTime.MinValue;
                DateTime _dtMaxWriteTime = DateTime.MinValue;
                string sDomainName = string.Empty;

                if (AALFileConverter.ParseFileName(strFileName, ref dtMin, ref dtMax, ref sDomainName, ref _dtMaxWriteTime))
                {
                    // Server names are compared case-insensitively via ToUpper; an empty server
                    // name accepts files of every server.
                    if (strServerName.Length > 0 && strServerName.ToUpper() != sDomainName.ToUpper())
                        continue;

                    if(bLastEventShouldHaveNonZeroEvents)
                    { 
                        try
                        { 
                            // Every file must be opened and parsed to count its events, and a file
                            // that cannot be read is skipped as if it were empty.
                            if(AALResult.GetSearchResultsFromXmlFile(aFiles[i]).Events.Count == 0)
                                continue;
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                    if (bReturnTimeOfTheFirstEvent)
                    {
                        // With the first-event flag set, the result is the maximum end time over
                        // all matching files, i.e. the moment up to which events are already
                        // stored. Example: files ending at 10:00 and 12:00 give 12:00.
                        if (dtMax > dtBoundaryTime)
                            dtBoundaryTime = dtMax;
                    }
                    else
                    {
                        // Otherwise the minimum start time is kept.
                        if (dtMin < dtBoundaryTime)
                            dtBoundaryTime = dtMin;
                    }
                }
            }

            return dtBoundaryTime;
        }

        /// <summary>
        /// Returns time of first event.
        /// </summary>
        /// <param name="strServerName">Server name. Sets string.Empty if you don't need it to influence on the search results.</param>
        private DateTime GetTimeOfTheFirstEvent(string strServerName)
        {
            return GetTimeOfTheBoundaryEvent(strServerName);
        }

        public bool IsNeedToSaveSnapshot()
        {
            List<ServerCatalog> aServers = null;
            bool ret = false;
            try
            {
                List<ServerCatalog> m_Servers = Ellavan.ADA.Common.ActiveDirectoryServices.AALConnectionManager.ServerCatalogs(TaskInfo.DomainName);

                aServers = m_Servers;
                // True only when the connection manager returns at least one server catalog; any
                // exception is logged and reported as false.
                ret = aServers != null && aServers.Count > 0;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("IsNeedToSaveSnapshot() failed. Error = '{0}'", ex);
                aalErrorsLoggerAdapter.LogError(string.Format(
                    Ellavan.ADA.Common.Resources.EllavanLoggingRecords.AdminAuditLogObtainServersError,
                    ex.Message));
            }
            return ret;
        }

        /// <param name="Server">Empty means that we ignore the Server.</param>
        private void GetAndValidateBoundaryEvent(string Server, bool bGetOldestEvent)
        {
            // If a file for this server already exists there is nothing to do.
            DateTime tOldestEvent = GetTimeOfTheFirstEvent(Server);
            if (tOldestEvent != DateTime.MinValue)
                return;
            // With bGetOldestEvent set, files from any server count, so single-exchange mode
            // reuses a boundary stored under another server name.
            tOldestEvent = GetTimeOfTheFirstEvent(bGetOldestEvent ? string.Empty : Server);
            if (tOldestEvent != DateTime.MinValue)
                return;

            // One second before now becomes both start and end of a placeholder file. The next
            // GetTimeOfTheFirstEvent call returns this moment, so GetSnapshot drops everything
            // older instead of keeping the whole buffer on the first run.
            tOldestEvent = System.DateTime.Now;
            tOldestEvent = tOldestEvent.AddSeconds(-1);

            string strAalFilePath = AALRepositoryManager.GetAALFolder(this.TaskInfo.DomainName, this.TaskInfo.SavePath) +
                                    Path.DirectorySeparatorChar +
                                    AALRepositoryManager.ConstructAALFileName(tOldestEvent, tOldestEvent, Server, true);

            try
            {
                AALResult EcrAALResult = new AALResult();

                // Saving an empty AALResult gives a file that GetTimeOfTheLastEvent skips; write
                // errors are ignored and the next run simply tries again.
                AALResult.SaveSearchResultsToXmlFile(strAalFilePath, EcrAALResult);
            }
            catch (Exception)
            {
            }
        }

        public void SaveSnapshot(List<string> aalServers, bool bSingleExchangeLogic)
        {
            System.Diagnostics.Trace.TraceInformation("========================================>>>>>>>>>>>>>>>>>>>>>>>>>>>>");
            
            // A null or empty list stops before any file or mutex is touched.
            if (aalServers == null || aalServers.Count == 0)
            {
                System.Diagnostics.Trace.TraceWarning("SaveSnapshot() failed. Server list is empty");
                return;
            }

            //adjusting the oldest event with future value to prevent
            // powershell calls with till big not existing amount of the Events. 
            foreach (var exch in aalServers)
            {
                // In single-exchange mode only the first server gets a placeholder, and below only
                // the first server is collected, with boundaries taken from files of every server.
                GetAndValidateBoundaryEvent(exch, bSingleExchangeLogic);
                if (bSingleExchangeLogic) 
                    break; //if bSingleExchangeLogic only one event and only one exch server should be processed.
            }

            // Taken once, before any server is queried, so all servers share the same upper bound
            // and events written during collection are left for the next run.
            DateTime dtLogicStart = DateTime.UtcNow;
            foreach (var exch in aalServers)
            {
                Mutex hMutex = null;
                bool bMutexOwned = false;
                string strMutexName = string.Empty;
                try
                {
                    // The mutex name is built from the server name, so collections for the same
                    // server are serialised across processes while different servers can proceed
                    // in parallel.
                    strMutexName = SynchronizationHelper.CreateGlobalWaitHandleName("AAL_Mutex_for_exchange_"  + exch);
                    hMutex = SynchronizationHelper.CreateAllowEveryoneMutex(strMutexName);
                    // ReleaseMutex in finally runs only if the wait succeeded; if it threw, hMutex is
                    // set but not owned.
                    EcrPowerShell.WaitMutexEx(hMutex, true, strMutexName);
                    bMutexOwned = true;
                    
                    // Read after the mutex is held, so a file written by another process for the
                    // same server is taken into account.
                    DateTime tOldestEvent = GetTimeOfTheFirstEvent(bSingleExchangeLogic ? string.Empty : exch);

                    GetSnapshot(exch, tOldestEvent, dtLogicStart);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.TraceError("Can't collect AAL data for server {0}. Error : {1}", exch, e.ToString());
                    aalErrorsLoggerAdapter.LogError(
                        string.Format(
                            Ellavan.ADA.Common.Resources.EllavanLoggingRecords.AdminAuditLogCollectFailed, e.Message));
                }
                finally
                {
                    // The release is guarded by bMutexOwned because ReleaseMutex on a mutex this
                    // thread does not own throws.
                    if (hMutex != null && bMutexOwned)
                        hMutex.ReleaseMutex();
                }
                if (bSingleExchangeLogic)
                    break; //if flag is set, we won't process other servers anyway
            }

            System.Diagnostics.Trace.TraceInformation("SaveSnapshot() : finished");
        }

        /// <summary>
        /// Gets Exchanage admin audit log data for specific server
        /// </summary>
        /// <param name="strServer">Exchange server name without domain; ie, specify "mailserver" not "mailserver.domain.example"</param>
        private void GetSnapshot(string strServer, DateTime tOldestEvent, DateTime tm2)
        {
            Trace.TraceInformation("GetSnapshot() : Exchange server = '{0}'. Events older then = '{1}', later then = '{2}'", strServer, tOldestEvent, tm2);

            if (string.IsNullOrEmpty(strServer))
            {
                System.Diagnostics.Trace.TraceError("GetSnapshot() failed : Exchange server is empty");
                return;
            }
           
            Trace.TraceInformation("GetSnapshot() : Exchange server processing = " + strServer);


            AALResult xmlResults = null;
            int MostRecentRows;
            // Starts at 2 so that totalEvents, halved here and doubled at the top of each pass,
            // requests 2, 4, 8, ... events.
            int numEvents = 2; // Number of events to get each time the getEventsCmd is run (times 2)

            Ellavan.ADA.Common.Exchange2010.EcrPowerShell powerShell = new EcrPowerShell(strServer, TaskInfo.DataProcessingAccount.UserName, TaskInfo.DataProcessingAccount.Password);

            // The forest must be initialised before any command runs; failure is logged and
            // nothing is fetched.
            if (String.IsNullOrEmpty(Singleton<DomainConfiguration>.Instance.InitializeForest(TaskInfo.DomainName)))
            {
                string strError = string.Format(Ellavan.ADA.Common.Resources.EllavanLoggingRecords.AdminAuditLogObtainForestError, TaskInfo.DomainName);
                aalErrorsLoggerAdapter.LogError(strError);
                Trace.TraceError(strError);
                return;
            }

            string[] arguments = new string[1];
            arguments[0] = string.Empty;

            bool bNeverInit = true;
            try
            {

                int totalEvents = numEvents / 2;
                bool _continue;

                DateTime tOldestRetrievedEvent = DateTime.MaxValue;
                DateTime tOldestEventUtc = tOldestEvent.ToUniversalTime();
                DateTime tm2Utc = tm2.ToUniversalTime();
                // Each pass reruns the query with twice the count and replaces xmlResults, so only
                // the last, largest batch is kept. Example with the boundary at 10:00: pass one
                // asks for 2 and gets events at 12:00 and 11:00, none old enough, so it repeats.
                // Pass two asks for 4 and gets one at 09:00, which is removed and ends the loop.
                do
                {
                    // Reset every pass; it stays true only if the final batch contained no event
                    // at or before the stored boundary.
                    bNeverInit = true;
                    totalEvents *= 2;
                    Trace.TraceInformation("GetSnapshot() : Requested maximum Count = " + totalEvents);

                    arguments[0] = totalEvents.ToString();
                    string strCommandScript = "Get-Container `\"ECRExchangeAdminEvents_BufferedCollection`\" | Get-Event -Count "+ totalEvents + " | Select-Object -ExpandProperty \"Data\"";
                    try
                    {
                        xmlResults = AALResult.GetSearchResultsFromXmlString(powerShell.ExecScript(strCommandScript, true));
                    }
                    catch (AALResultException xmlEx)
                    {
                        Trace.TraceError("GetSnapshot() : method 'AALResult.GetSearchResultsFromXmlString()' failed. Error = '{0}'", xmlEx);
                        aalErrorsLoggerAdapter.LogError(string.Format(
                            Ellavan.ADA.Common.Resources.EllavanLoggingRecords.AdminAuditLogPowerShellError,
                            xmlEx.Message));
                        return;
                    }

                    // Fewer events than requested means the buffer holds no more, so the loop can
                    // stop.
                    _continue = xmlResults.Events.Count < totalEvents;

                    Trace.TraceInformation("GetSnapshot() : Count of the retrieved events = " + xmlResults.Events.Count);

                    // Walks backwards so that RemoveAt does not shift the indexes still to be
                    // visited.
                    for (MostRecentRows = xmlResults.Events.Count - 1; MostRecentRows >= 0; MostRecentRows--)
                    {
                        DateTime dtMax = Convert.ToDateTime(xmlResults.Events[MostRecentRows].RunDateUTC);
                        DateTime dtMaxUtc = dtMax.ToUniversalTime();


                        // tOldestRetrievedEvent keeps the earliest time seen across all passes,
                        // including events that are then removed; it only feeds the gap message
                        // below.
                        if (dtMaxUtc < tOldestRetrievedEvent)
                        {
                            tOldestRetrievedEvent = dtMaxUtc;
                        }

                        // if date of the Event is older that date of the last collected event then we delete them.
                        if (dtMaxUtc <= tOldestEventUtc)
                        {
                            // Events at or before the boundary are already stored in an earlier
                            // file, and seeing one shows the batch reaches back far enough.
                            xmlResults.Events.RemoveAt(MostRecentRows);
                            // if data has not been saturated yet then we need to make another cycle iteration.
                            _continue = true;
                            // we shouldn't show this message because the database has been saturated
                            bNeverInit = false;
                        }   
                        else if(dtMaxUtc > tm2Utc)
                        {
                            // remove Events if it happend later then our starting moment. 
                            // non current exchange servers can lead to such side effect.  
                            xmlResults.Events.RemoveAt(MostRecentRows);
                        }
                    }

                    Trace.TraceInformation("GetSnapshot() : Count of the retrieved events after filtering (by Activation time) = " + xmlResults.Events.Count);

                } while (!_continue);


                DateTime timeLastEvent = DateTime.MinValue;
                // bNeverInit still true means the loop ended only because the buffer ran dry
                // without reaching the stored boundary, so events between that boundary and the
                // oldest retrieved one may be missing. The check is made only when some non-empty
                // file already exists.
                if (bNeverInit && GetTimeOfTheLastEvent(ref timeLastEvent))
                {
                    if (xmlResults.Events.Count > 0)
                    {
                        // Reports the size of the gap in whole hours, truncated by the int cast.
                        string strInfo = string.Format("The domain {0} needs bigger Snapshots amounts. Power Shell command 'Get-Container ECRExchangeAdminEvents_BufferedCollection | Get-Event' can't load events from {1} to {2} ({3} hours).", strServer, tOldestEventUtc, tOldestRetrievedEvent, (int)(tOldestRetrievedEvent - tOldestEventUtc).TotalHours);
                        aalErrorsLoggerAdapter.LogError(strInfo);
                    }
                    else
                    {
                        // No events at all were kept after the boundary, while older stored data
                        // exists.
                        string strError = string.Format("The domain {0} couldn't get any info after the specifed moment {1}. Please check the machine time. The task is out of audit time duration. ", strServer, timeLastEvent);
                        aalErrorsLoggerAdapter.LogError(strError);
                    }
                }
            }
            catch (Exception e)
            {
                //if exception is raised while executing we want to write it in log
                Trace.TraceError("GetSnapshot() failed : Error = '{0}'", Properties.Resources.STR_POWERSHELL_BROKEN, e);
                aalErrorsLoggerAdapter.LogError(
                            string.Format(
                                Ellavan.ADA.Common.Resources.EllavanLoggingRecords.AdminAuditLogCollectFailed, e.Message));
                return;
            }            

            // If every event was filtered out, no file is written and the next run starts from the
            // same boundary.
            if (xmlResults.Events.Count > 0)
            {
                // Start and end of the new file are the minimum and maximum event times, converted
                // to local time; the first event only seeds both values.
                DateTime boundaryUtc = Convert.ToDateTime(xmlResults.Events[0].RunDateUTC);
                DateTime boundary = boundaryUtc.ToLocalTime();

                DateTime endLocal = boundary;

                foreach (AALResult._Event ecr in xmlResults.Events)
                {
                    DateTime itemUtc = Convert.ToDateTime(ecr.RunDateUTC);
                    DateTime item = itemUtc.ToLocalTime();
                    if (item > endLocal)
                    {
                        endLocal = item;
                    }
                    if (item < boundary)
                    {
                        boundary = item;
                    }
                }

                string aalFile = AALRepositoryManager.GetAALFolder(this.TaskInfo.DomainName, this.TaskInfo.SavePath) + Path.DirectorySeparatorChar + AALRepositoryManager.ConstructAALFileName(
                    boundary,
                    endLocal,
                    strServer,
                    false);

                // These steps change the events in place before saving; one ConnectionSingleton is
                // shared by all CorrectCNs calls and closed once afterwards.
                EcrSnapshot.UpdateAALResult(xmlResults, TaskInfo);

                ConnectionSingleton connectionSingleton = new ConnectionSingleton();

                foreach (AALResult._Event ecr in xmlResults.Events)
                {

                    AALEventCallerCorrector.CorrectCNs(ecr, connectionSingleton);
                }

                connectionSingleton.CloseExistingConnections();

                // Written last, so an exception in the steps above leaves no new file and the same
                // range is fetched again on the next run.
                AALResult.SaveSearchResultsToXmlFile(aalFile, xmlResults);

                Trace.TraceInformation("GetSnapshot() : received and processed data will be saved into the file '" + Path.GetFileName(aalFile) + "' . Oldest event time = '" + boundary.ToString() + "', newest event time = '" + endLocal.ToString());
            }

            Trace.TraceInformation("GetSnapshot() : finished for server " + strServer);
        }
    }
}
