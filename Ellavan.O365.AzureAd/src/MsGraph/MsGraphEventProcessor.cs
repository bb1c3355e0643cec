/*
 * Stores audit events converted from Graph responses as files in a repository folder, and prunes
 * that folder. Initialize reads the existing files to seed the duplicate cache and the resume time
 * LastEventTimeWritten. It must run before any response is processed, because the cache is created
 * there. Each response is converted, checked against the cache, filtered and written to a temp
 * file, which is then renamed after its newest event or deleted. The base class writes one file
 * per response, while the single-file subclass appends every response to one open temp file until
 * Dispose runs retention.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Ellavan.Common.AzureApi.JSON;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureAd.MsGraph.Converter;
using static Ellavan.Common.Services.IO.FileHelper;
using static Ellavan.Common.Services.TraceHelper;
using static Ellavan.O365.AzureAd.ManagementApi.RepositoryManager;

namespace Ellavan.O365.AzureAd.MsGraph
{
	abstract class MsGraphEventProcessor : VelleNoGraphEventProcessor
	{
		protected readonly string _repository;
		/// <summary>
		/// Duplicate cache; it is assigned only in Initialize, and only when the repository already
		/// has files.
		/// </summary>
		protected MsGraphEventsCache<MaapiAzureAdEvent> cache;
		protected readonly MsGraphApiAzureAdConverter _converter;
		protected readonly IAuditLogEventFilter<MaapiAzureAdEvent> _filter;
		/// <summary>
		/// Seconds taken off the resume time so the next query re-reads a short window; repeats
		/// from that window are dropped by the cache.
		/// </summary>
		readonly int auditLogBackwardEventOverlap;
		DateTime lastEventTimeWritten;
		/// <summary>
		/// Files written without new events, kept for ProcessZeroFiles; every access locks the list
		/// itself.
		/// </summary>
		protected List<ZeroSizeFiles> zeroFiles = new List<ZeroSizeFiles>();
		bool disposed;

		protected MsGraphEventProcessor(
			string repository,
			MsGraphApiAzureAdConverter converter, 
			IAuditLogEventFilter<MaapiAzureAdEvent> filter = null, 
			int auditLogBackwardEventOverlap = 60)
		{
			this._repository = repository;
			this._converter = converter;
			this._filter = filter;
			this.auditLogBackwardEventOverlap = auditLogBackwardEventOverlap;
		}

		protected int AuditLogBackwardEventOverlap => this.auditLogBackwardEventOverlap;

		public DateTime LastEventTimeWritten
		{
			get { return this.lastEventTimeWritten; }
		}

		void setLastEventTimeWritten(DateTime value)
		{
			lastEventTimeWritten = value;
		}

		public bool SupportInitialResponse
		{
			get { return true; }
		}

		public virtual void Initialize()
		{
			var rm = new RepositoryManager(_repository);

			var files = rm.GetFiles(); // Get all files found in repository folder
			if (!files.Any()) return;

			// Resume time starts at the newest file creation time.
			var lastEventTimeWritten = files.Max(e => e.CreationTime);
			setLastEventTimeWritten(lastEventTimeWritten);

			var endTime = files.Min(e => e.CreationTime);

			// Seeds the cache from the existing files, with a cutoff 7 days before the newest
			// creation time.
			cache = new MsGraphEventsCache<MaapiAzureAdEvent>(files, LastEventTimeWritten.AddDays(-7));

			// Keeps whichever is later: the newest file time or the newest event time in the
			// cache.
			setLastEventTimeWritten(LastEventTimeWritten > cache.LastEventTime ? LastEventTimeWritten : cache.LastEventTime);


			if (LastEventTimeWritten != DateTime.MinValue)
			{
				// With 60 seconds of overlap and a resume time of 12:00:00, an earliest file at
				// 11:59:30 gives 11:59:30.001, while an earliest file at 10:00 gives 11:59:00.
				if (endTime >= LastEventTimeWritten.AddSeconds(-AuditLogBackwardEventOverlap))
				{
					setLastEventTimeWritten(endTime.AddMilliseconds(1));
					Trace.TraceInformation("File with events starting at {0} overlaps {1}", files.Max(e => e.CreationTime), LastEventTimeWritten);
				}
				else
				{
					setLastEventTimeWritten(LastEventTimeWritten.AddSeconds(-AuditLogBackwardEventOverlap));
				}
			}
		}

		protected virtual void ProcessZeroFiles()
		{
			lock (zeroFiles)
			{
				if (zeroFiles.Count == 0) return; // If list is empty - do nothing

				// The newest time among entries that have events is the cut-off; only older
				// entries without events are deleted.
				if (zeroFiles.Any(e => e.hasEvents))
				{
					// if there IS a file that contains FalseEvents 
					var newestEventTime = zeroFiles.Where(e => e.hasEvents).Max(e => e.timeWritten);

					foreach (var file in zeroFiles)
					{
						if (file.timeWritten >= newestEventTime) continue; // If current zero file holds the more recent time than newestEventTime, go on to the next file
						if (!file.hasEvents)
						{
							// If this file has no events - delete this file
							Trace.TraceInformation("Deleting empty file " + file.fileName);
							DeleteFileSafe(file.fileName);
						}
					}
				}
				else
				{
					// if currently EVERY single file in list has no events
					for (var i = 0; i < zeroFiles.Count - 1; i++) // Iterate through the whole list except the last file
					{
						// When no entry has events, the last recorded entry is spared. For
						// example, with three entries only the first two are deleted.
						Trace.TraceInformation("Deleting empty file " + zeroFiles[i].fileName);
						DeleteFileSafe(zeroFiles[i].fileName);
					}
				}
				// The list is emptied whatever was deleted, so each entry is judged in one pass
				// only.
				zeroFiles.Clear();
			} //lock
		}


		protected void DoRetentionInternal()
		{
			ProcessZeroFiles(); // Deletes all files marked as zeroSize or just the older ones

			var rm = new RepositoryManager(_repository);
			// Deletes every file the repository manager lists between DateTime.MinValue and 30
			// days ago.
			foreach (var ef in rm.GetFiles(DateTime.MinValue, DateTime.UtcNow.AddDays(-30)))
			{
				var fileName = ef.FileName;

				DeleteFileSafe(fileName);
			}
			Trace.TraceInformation("Repository for processing empty event files");
			// Only files from the last 24 hours are checked for small size.
			var files = rm.GetFiles(DateTime.UtcNow.AddHours(-24), DateTime.UtcNow);

			if (files != null && files.Count > 0)
			{
				// Files whose last event time equals this maximum are always kept.
				var timeWritten = files.Max(e => e.LastEventTimeWritten);
				var firstCreationTime = files.Min(e => e.CreationTime); // The earliest time any file in the repository was created at
				var firstTimeWritten = files.Min(e => e.LastEventTimeWritten); // The earliest time any file in the repository was written at

				foreach (var file in files)
				{
					if (file.LastEventTimeWritten >= timeWritten) continue; // Skip the file holding the most recent events

					try
					{
						var path = Path.Combine(_repository, file.FileName);
						var info = new FileInfo(path); // Get file info

						// A file that is both earliest created and earliest written is also kept.
						if (file.CreationTime <= firstCreationTime && file.LastEventTimeWritten <= firstTimeWritten)
							continue; // Skip the earliest file

						// Under 100 bytes the file counts as empty, so a 60-byte file goes and a
						// 100-byte file stays.
						if (info.Length < 100)
						{
							// file size is less than 100 bytes
							Trace.TraceInformation("Earliest file is empty, deleting file: {0}, {1} bytes", path, info.Length);
							DeleteFileSafe(path);
						}
					}
					catch (Exception e)
					{
						// A failure on one file is only logged, and the loop goes on to the next
						// file.
						Trace.TraceWarning("Maintanance exception, deleting file:" + file.FileName + ", " + "Exception:" + e);
					}
				}
			}
			Trace.TraceInformation("Repository retention complete");
		}

		protected virtual void DoRetention()
		{
			DoRetentionInternal();
		}

		protected void ProcessResponseInternal(ICollection<JsonVal> responseArray)
		{
			// An empty response returns before any temp file is created.
			if (!responseArray.Any()) return;

			FileHelper.CreateDirectoryIfNotExists(_repository);
			var tmpFile = FileHelper.CreateTempFileName(_repository);

			MaapiAzureAdEvent lastEvent = null;
			var count = 0;
			// The receive time is taken once and becomes part of the final file name.
			var time = DateTime.UtcNow;

			try
			{
				using (var fileStream = File.OpenWrite(tmpFile))
				using (var xmlWriter = new XmlWriter<MaapiAzureAdEvent>(fileStream))
				{
					foreach (var ev in _converter.ConvertToEvents(responseArray))
					{
						lock (cache)
						{
							// Cached events are not written again, but they still update
							// lastEvent, so a repeated response can still name a file.
							if (!cache.Contains(ev))
							{
								if (_filter == null || _filter.Filter(ev))
								{
									cache.Add(ev);
									xmlWriter.Write(ev);
									count++;
									TraceHelper.TraceVerbose($"Write event, Id {ev.Id}");
								}
								else
								{
									TraceHelper.TraceVerbose($"Event {ev.Id} filtered out");
									// Filtered events never reach the lastEvent update below.
									continue;
								}
							}

							if (lastEvent == null)
								lastEvent = ev;
							// lastEvent holds the greatest TimeGenerated; on a tie the event seen
							// first is kept.
							if (ev.TimeGenerated > lastEvent.TimeGenerated)
								lastEvent = ev;
						}
					}
				}
			}
			catch
			{
				// Any failure while writing removes the partial temp file before the exception is
				// rethrown.
				DeleteFileSafe(tmpFile);
				throw;
			}

			// A newest event time equal to the resume time set in Initialize marks the response as
			// a repeat, so the file is discarded.
			if (lastEvent != null && !lastEvent.TimeGenerated.Equals(LastEventTimeWritten))
			{
				// File to be moved
				string filePathNew = Path.Combine(_repository, CreateFileName(lastEvent.Id, lastEvent.TimeGenerated, time));
				FileHelper.MoveFileSafe(tmpFile, filePathNew);
				Trace.TraceInformation($"Received {filePathNew}: {count} events");

				// A count of zero means every event was already cached; the file is recorded with
				// hasEvents true and the event's TimeWritten.
				if (count == 0)
				{
					lock (zeroFiles)
					{
						zeroFiles.Add(new ZeroSizeFiles()
						{
							fileName = filePathNew,
							timeWritten = lastEvent.TimeWritten,
							hasEvents = true
						});
					}
				}
			}
			else
			{
				// No events, or the same events again caused by throttling
				Trace.TraceInformation("Deleting file: {0}", tmpFile);
				DeleteFileSafe(tmpFile);
			}
		}

		public virtual void ProcessResponse(ICollection<JsonVal> responseArray)
		{
			ProcessResponseInternal(responseArray);
		}

		public virtual void ProcessInitialResponse(ICollection<JsonVal> responseArray, DateTime receivingTime)
		{
			bool isZeroEventFile = false;
			FileHelper.CreateDirectoryIfNotExists(_repository);

			var tmpFile = CreateTempFile(_repository);

			try
			{
				// For events at 10:00 and 10:05, the id and time of the 10:05 event are kept; with
				// no events the receiving time is used.
				Guid newLastId = Guid.Empty;
				DateTime newLastTimeGenerated = receivingTime;
				DateTime lastTimeGenerated = DateTime.MinValue;

				if (responseArray.Any())
				{
					foreach (var ev in _converter.ConvertToEvents(responseArray))
					{
						if (lastTimeGenerated < ev.TimeGenerated)
						{
							lastTimeGenerated = ev.TimeGenerated;
							newLastId = ev.Id;
						}
					}
					if (lastTimeGenerated != DateTime.MinValue)
					{
						newLastTimeGenerated = lastTimeGenerated;
					}
				}

				var id = newLastId;

				// With no event, a random id names the file and marks it as holding no events.
				if (id == Guid.Empty)
				{
					id = Guid.NewGuid();
					isZeroEventFile = true;
				}

				var fileNameNew = Path.Combine(_repository, CreateFileName(id, newLastTimeGenerated, DateTime.UtcNow));

				// A writer is opened and disposed without writing, so the file carries the newest
				// id and time only through its name.
				using (new XmlWriter<MaapiAzureAdEvent>(tmpFile))
				{
				}

				FileHelper.MoveFileSafe(tmpFile, fileNameNew);

				lock (zeroFiles)
				{
					// hasEvents is true only when the response contained at least one event.
					zeroFiles.Add(new ZeroSizeFiles()
					{
						fileName = fileNameNew,
						timeWritten = newLastTimeGenerated,
						hasEvents = !isZeroEventFile
					});
				}

				Trace.TraceInformation("Created file: " + fileNameNew);
			}
			catch
			{
				DeleteFileSafe(tmpFile);
				throw;
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// Retention runs only on an explicit Dispose, and the flag below limits it to
					// one run.
					DoRetention();
				}
				this.disposed = true;
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
		}


		/// <summary>
		/// Entry for a file that may hold no events, with the time ProcessZeroFiles uses to order
		/// entries.
		/// </summary>
		protected struct ZeroSizeFiles
		{
			public DateTime timeWritten;
			public string fileName;
			public bool hasEvents;
		}
	}

	/// <summary>
	/// Appends every response to one temp file held open by xmlWriter; the file is renamed only
	/// when disposal runs DoRetention.
	/// </summary>
	class MsGraphEventProcessorSingleFile : MsGraphEventProcessor
	{
		public MsGraphEventProcessorSingleFile(
			string repository,
			MsGraphApiAzureAdConverter converter, 
			IAuditLogEventFilter<MaapiAzureAdEvent> filter = null,
			int auditLogBackwardEventOverlap = 60)
			: base(repository, converter, filter, auditLogBackwardEventOverlap)
		{
		}

		/// <summary>
		/// Serializes ProcessResponse calls, which share tmpFileName, the writer, lastEvent and
		/// count.
		/// </summary>
		readonly object lokObj = new object();

		string tmpFileName;
		MaapiAzureAdEvent lastEvent;
		int count; // Number of events written to output file
		XmlWriter<MaapiAzureAdEvent> xmlWriter;

		protected override void DoRetention()
		{
			// The temp file is closed and renamed first, so the retention scans below see it.
			MoveAndCloseTempFile();
			DoRetentionInternal();
		}

		public override void ProcessResponse(ICollection<JsonVal> responseArray)
		{
			if (!responseArray.Any()) return;

			FileHelper.CreateDirectoryIfNotExists(_repository);

			lock (lokObj)
			{
				// The temp name and writer are created on the first non-empty response and reused
				// by later ones.
				if (string.IsNullOrEmpty(tmpFileName))
				{
					tmpFileName = FileHelper.CreateTempFileName(_repository);
				}

				try
				{
					if (this.xmlWriter == null)
					{
						this.xmlWriter = new XmlWriter<MaapiAzureAdEvent>(tmpFileName);
					}

					foreach (var ev in _converter.ConvertToEvents(responseArray))
					{
						// The cache is not locked here; lokObj alone serializes these calls within
						// one instance.
						if (!cache.Contains(ev))
						{
							if (_filter == null || _filter.Filter(ev))
							{
								cache.Add(ev);
								this.xmlWriter.Write(ev);
								count++;
								TraceHelper.TraceDebug($"Write event, Id {ev.Id}");
							}
							else
							{
								TraceHelper.TraceDebug($"Event {ev.Id} filtered out");
								continue;
							}
						}
						if (lastEvent == null)
							lastEvent = ev;
						// Uses >= so a tie takes the event seen last, unlike the base class.
						if (ev.TimeGenerated >= lastEvent.TimeGenerated)
							lastEvent = ev;
					}
				}
				catch
				{
					// On rethrow, the temp file and writer stay in place, along with the events
					// already written.
					Trace.TraceInformation("Exception while converting activity to event");
					throw;
				}
			}
		}

		void MoveAndCloseTempFile()
		{
			// Close temporary file if being used
			this.xmlWriter?.Dispose();

			// If no response arrived, there is nothing to move.
			if (string.IsNullOrEmpty(tmpFileName)) return;

			if (lastEvent != null && !lastEvent.TimeGenerated.Equals(LastEventTimeWritten))
			{
				// The name uses the closing time rather than the time any response was received.
				string filePathNew = Path.Combine(_repository, CreateFileName(lastEvent.Id, lastEvent.TimeGenerated, DateTime.UtcNow));
				FileHelper.MoveFileSafe(tmpFileName, filePathNew);
				Trace.TraceInformation($"Received {filePathNew}: {count} events");

				if (count == 0)
				{
					lock (zeroFiles)
					{
						zeroFiles.Add(new ZeroSizeFiles()
						{
							fileName = filePathNew,
							timeWritten = lastEvent.TimeWritten,
							hasEvents = true
						});
					}
				}
			}
			else
			{ 
				Trace.TraceInformation("Deleting file: {0}", tmpFileName);
				FileHelper.DeleteFileSafe(tmpFileName);
			}
		}
	}
}
