/*
 * Streams converted logon records from XML files stored under a folder. The repository manager
 * picks the files created after the start date, and they are sorted by ascending CreationTime and
 * cached on first use. LoadLogonEvents reads each file in that order, converts every event and
 * yields the non-null results lazily. GetLastLogonFileTimeWritten reports how far the loaded files
 * reach, so it should be read after enumeration.
 */
using Ellavan.Common.Services.IO;
using Ellavan.O365.AzureAdAuditDataModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Ellavan.O365.AzureAd.GraphApiLogons
{
  internal class GraphApiLogonProvider
  {
    private LogonRepositoryManager repositoryManager;
    private DateTime filterTime;
    private string logonsPath;
    private List<LogonFile> logonFilesAfterDate;

    public GraphApiLogonProvider(string logonsPath, LogonRepositoryManager repositoryManager, DateTime fromDate)
    {
      this.filterTime = fromDate;
      this.logonsPath = logonsPath;
      this.repositoryManager = repositoryManager;
    }

    /// <summary>
    /// Loads the file list once and reuses it, so the events and the last-file time come from the
    /// same snapshot.
    /// </summary>
    private List<LogonFile> GetLogonFilesAfterDate()
    {
      if (this.logonFilesAfterDate == null)
        this.logonFilesAfterDate = this.LoadLogonFilesAfterDate();
      return this.logonFilesAfterDate;
    }

    /// <summary>
    /// An iterator, so nothing is read, not even the file list, until the caller first advances it.
    /// If the caller stops early, disposing the iterator still closes the open file.
    /// </summary>
    public IEnumerable<AzureAdChange> LoadLogonEvents()
    {
      List<LogonFile>.Enumerator enumerator = this.GetLogonFilesAfterDate().GetEnumerator();
      try
      {
        while (enumerator.MoveNext())
        {
          LogonFile current = enumerator.Current;
          Trace.TraceInformation("[AZURE AD] Started file processing: " + current.FileName);
          using (FileStream fileStream = File.OpenRead(Path.Combine(this.logonsPath, current.FileName)))
          {
            using (XmlReader<GraphApiLogonEvent> xmlReader = new XmlReader<GraphApiLogonEvent>((Stream) fileStream))
            {
              // Reads until the reader returns no event. A read error is only logged, and the loop
              // goes on as long as an event comes back.
              while (true)
              {
                Exception errorOut = null;
                GraphApiLogonEvent graphApiLogonEvent = xmlReader.SafeReadEvent(out errorOut);
                if (errorOut != null)
                  Trace.TraceError(string.Format("[AZURE AD ERROR] Deserialization issue within file {0}, message= {1}. Retrying", (object) current.FileName, (object) errorOut));
                if (graphApiLogonEvent != null)
                {
                  AzureAdChange item = GraphApiLogonEventConverter.Convert(graphApiLogonEvent);
                  // Events that fail conversion are dropped and do not stop the file.
                  if (item != null)
                    yield return item;
                }
                else
                  break;
              }
            }
          }
          Trace.TraceInformation("[AZURE AD] Finished processing file: " + current.FileName);
          current = null;
        }
      }
      finally
      {
        enumerator.Dispose();
      }
    }

    public DateTime GetLastLogonFileTimeWritten
    {
      get
      {
        // Does not trigger loading. Before enumeration has started, or when no files matched, it
        // returns the original start date; otherwise it returns the creation time of the newest
        // file, since the list is sorted ascending.
        return this.logonFilesAfterDate == null || this.logonFilesAfterDate.Count == 0 ? this.filterTime : this.logonFilesAfterDate.Last<LogonFile>().CreationTime;
      }
    }

    private List<LogonFile> LoadLogonFilesAfterDate()
    {
      List<LogonFile> filesCreatedAfter = this.repositoryManager.GetFilesCreatedAfter(this.filterTime);
      // Sorting puts older files first, which the last-file time above relies on.
      filesCreatedAfter.Sort((Comparison<LogonFile>) ((e, s) => e.CreationTime.CompareTo(s.CreationTime)));
      return filesCreatedAfter;
    }
  }
}
