/*
 * Reads event log entries for a domain from its repository, then, when the domain root's save path
 * differs, also reads event files from that root. The root files are copied into a temporary
 * directory under a global mutex and semaphore and read through a filter naming just those files.
 * Only entries with event ID 4662 or 566 are passed on from them, and the directory is deleted
 * afterwards. A per-domain read lock is held while entries are enumerated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EventAnalysis;
using Ellavan.ADA.Common.EventFileEngine;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Threading;

internal sealed class TempRepositoryEventLogManager : IEventLogManager
{
	private string repositoryPath;

	private string domainName;

	private IFilter<EllaVanEventFile> fileFilter;

	public TempRepositoryEventLogManager(string domainName, string repositoryPath, IFilter<EllaVanEventFile> fileFilter)
	{
		this.domainName = domainName;
		this.repositoryPath = repositoryPath;
		this.fileFilter = fileFilter;
	}

	/// <summary>
	/// Being an iterator, this takes the lock only when enumeration starts and releases it when
	/// enumeration ends or the enumerator is disposed, so a caller that stops early must dispose
	/// it.
	/// </summary>
	public IEnumerable<ELEntry> GetEntries()
	{
		using (ReaderWriterResourceLock p = ResourceLockFactory.CreateLock(domainName))
		{
			Trace.TraceInformation(ResourceStrings.GetString(-1403065122));
			p.EnterReadLock();
			try
			{
				IList<EllaVanEventFile> list = GetRootEventFiles();
				IEnumerator<ELEntry> enumerator = new RepositoryEventLogManager(domainName, repositoryPath, fileFilter).GetEntries().GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						yield return enumerator.Current;
					}
				}
				finally
				{
					enumerator.Dispose();
				}
				// An empty list, as when the repository is the root path itself, skips the copy
				// and the second pass.
				if (list.Any())
				{
					string text = FileHelper.CreateTempDirectoryName(repositoryPath);
					CopyEventFiles(list, text);
					try
					{
						enumerator = new RepositoryEventLogManager(domainName, text, new EventFileFilter(list)).GetEntries().GetEnumerator();
						try
						{
							while (enumerator.MoveNext())
							{
								ELEntry current = enumerator.Current;
								if (current.m_eventid == 4662 || current.m_eventid == 566)
								{
									yield return current;
								}
							}
						}
						finally
						{
							enumerator.Dispose();
						}
					}
					finally
					{
						// Runs even if reading the copies throws, so the temporary directory is
						// not left behind.
						DeleteTempDirectory(list, text);
					}
				}
				list = null;
			}
			finally
			{
				p.ExitReadLock();
			}
		}
	}

	private IList<EllaVanEventFile> GetRootEventFiles()
	{
		string rootDNSavePath = ADSnapshot.GetRootDNSavePath(Directory.GetParent(repositoryPath).ToString(), domainName);
		List<EllaVanEventFile> files = new List<EllaVanEventFile>();
		// The comparison ignores case, so a differently cased path to the same root still counts
		// as the root and yields no files.
		if (!StringExtensions.EqualsCaseInsensitive(repositoryPath, rootDNSavePath))
		{
			EventFileRepositoryReader.GetEventLogFiles(rootDNSavePath, fileFilter).ForEach(delegate(string filePath)
			{
				files.Add(new EllaVanEventFile(filePath));
			});
		}
		return files;
	}

	private void CopyEventFiles(IEnumerable<EllaVanEventFile> files, string targetDirectory)
	{
		MutexManager.WaitForMutex(domainName, MutexLevel.Global, MutexPrefixes.Merging);
		MutexManager.OwnSemaphore(domainName, MutexLevel.Global, MutexPrefixes.AdevtFile, 100, 100);
		if (!Directory.Exists(targetDirectory))
		{
			Directory.CreateDirectory(targetDirectory);
		}
		foreach (EllaVanEventFile item in files)
		{
			try
			{
				File.Copy(item.FullPath, Path.Combine(targetDirectory, item.FileName), overwrite: true);
			}
			catch (Exception ex)
			{
				Trace.TraceWarning(ResourceStrings.GetString(-1403065214), item, ex);
			}
		}
		// The semaphore is released before being closed, using the count that the release
		// returned.
		int semaphoreCount = MutexManager.ReleaseSemaphore(domainName, MutexLevel.Global, MutexPrefixes.AdevtFile);
		MutexManager.CloseSemaphore(domainName, MutexLevel.Global, MutexPrefixes.AdevtFile, semaphoreCount, 99);
	}

	private static void DeleteTempDirectory(IEnumerable<EllaVanEventFile> files, string directory)
	{
		if (Directory.Exists(directory))
		{
			Directory.Delete(directory, recursive: true);
		}
	}
}
