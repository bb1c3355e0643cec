/*
 * Lists the repository folder's XML event files and names new ones. GetFiles keeps only names
 * EventFileParser can parse, sorts them by creation time and then by last event time written, and
 * keeps those whose last event time written falls in the requested window; a missing folder gives
 * an empty collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Ellavan.Common.Services.Time;

namespace Ellavan.O365.AzureAd.ManagementApi
{
    /// <summary>
    /// Implements events repository that stores audit logs as files on disk.
    /// </summary>
	public class RepositoryManager : IEventFileRepositoryManager
    {
        private string _repositoryFolder;

        public RepositoryManager(string repository)
        {
            _repositoryFolder = repository;
        }


        public Collection<EventFile> GetFiles()
        {
            // The lower bound is exclusive, so a file whose last event time equals
            // DateTime.MinValue is still left out.
            return GetFiles(DateTime.MinValue, DateTime.MaxValue);
        }

        public Collection<EventFile> GetFiles(DateTime from, DateTime to)
        {
            return GetFiles(from, to, f => f.LastEventTimeWritten);
        }

        private Collection<EventFile> GetFiles(
            DateTime from,
            DateTime to,
            Func<EventFile, DateTime> func)
        {
            var items = new List<EventFile>();
            if (Directory.Exists(_repositoryFolder))
            {
                foreach (var fileName in Directory.GetFiles(_repositoryFolder, "*.xml"))
                {
                    if (EventFileParser.TryParse(fileName, out EventFile item))
                        items.Add(item);
                }

                items = items.OrderBy(_ => _.CreationTime).ThenBy(f => f.LastEventTimeWritten).ToList();

                // Walking backwards lets RemoveAt run without shifting entries not yet checked.
                for (var i = items.Count - 1; i >= 0; i--)
                {
                    // Keeps the window (from, to]: with from at 10:00, a file last written at
                    // 10:00 is dropped and one at 10:01 kept.
                    if (!(func(items[i]) > from && func(items[i]) <= to))
                    {
                        items.RemoveAt(i);
                    }
                }
            }

            return new Collection<EventFile>(items);
        }

        public static string CreateFileName(Guid id, DateTime contentTime, DateTime timeWritten)
        {
            // Each time is passed through TimeToDWORD and written as eight lowercase hex digits,
            // so the name reads content-time.write-time.id.xml.
            return string.Format(
                "{0}.{1}.{2}.xml",
                DateTimeFunctions.TimeToDWORD(contentTime).ToString("x8"),
                DateTimeFunctions.TimeToDWORD(timeWritten).ToString("x8"),
                id);
        }
    }
}
