using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.O365.AzureAd.GraphApiLogons.Collector;

namespace Ellavan.O365.AzureAd.GraphApiLogons.Repository
{
	/// <summary>
	/// Repository of failed intervals for Microsoft Graph Api.
	/// </summary>
	internal class FailedLogonIntervalsRepositoryManager
	{
		private const string _failedIntervalFilePrefix = "FailedInterval";
		private const string _failedIntervalFileNameFormat = _failedIntervalFilePrefix + "_{0}.xml";
		/// <summary>
		/// Combined with the prefix, this matches names such as FailedInterval_&lt;id&gt;.xml.
		/// </summary>
		private const string _failedIntervalFileNameSearchPattern = "_*.xml";

		private readonly string _directoryPath;

		/// <summary>
		/// Standart constructor for FailedLogonIntervalsRepositoryManager type.
		/// </summary>
		/// <param name="directoryPath">Path for directory to store failed intervals files.</param>
		public FailedLogonIntervalsRepositoryManager(string directoryPath)
		{
			_directoryPath = directoryPath;
		}

		private string GetFilePathForInterval(GraphApiCollectInterval collectInterval)
		{
			// The "N" format writes the Id as 32 hex digits without hyphens, so it holds no
			// underscore to break the split in ReadInterval.
			string fileName = string.Format(_failedIntervalFileNameFormat, collectInterval.Id.ToString("N"));
			return Path.Combine(_directoryPath, fileName);
		}

		/// <summary>
		/// Tries to read one GraphApiCollectInterval from repository.
		/// </summary>
		/// <param name="failedCollectInterval">GraphApiCollectInterval to find in repository.</param>
		/// <returns>Returns GraphApiCollectInterval if it was found; otherwise returns null.</returns>
		public GraphApiCollectInterval TryReadIntervalFromFile(GraphApiCollectInterval failedCollectInterval)
		{
			string intervalFilePath = GetFilePathForInterval(failedCollectInterval);
			return ReadInterval(intervalFilePath);
		}

		/// <summary>
		/// Remove GraphApiCollectInterval from repository.
		/// </summary>
		/// <param name="collectInterval">GraphApiCollectInterval to find in repository.</param>
		public void RemoveInterval(GraphApiCollectInterval collectInterval)
		{
			string intervalFilePath = GetFilePathForInterval(collectInterval);
			FileHelper.DeleteFileSafe(intervalFilePath);
		}

		/// <summary>
		/// Writes GraphApiCollectInterval to repository.
		/// </summary>
		/// <param name="collectInterval">GraphApiCollectInterval to serialize to repository.</param>
		public void WriteInterval(GraphApiCollectInterval collectInterval)
		{
			var filePath = GetFilePathForInterval(collectInterval);

			// The old file is removed first because File.OpenWrite does not truncate, and a
			// shorter write would leave old bytes at the end.
			FileHelper.DeleteFileSafe(filePath);

			using (var intervalFileStream = File.OpenWrite(filePath))
			using (var xmlWriter = new XmlWriter<GraphApiCollectInterval>(intervalFileStream))
			{
				xmlWriter.Write(collectInterval);
			}
		}

		private static GraphApiCollectInterval ReadInterval(string filePath)
		{
			GraphApiCollectInterval interval = null;
			// Any read or deserialize failure is logged and reported as null, never thrown.
			try
			{
				using (var fileStream = File.OpenRead(filePath))
				using (var xmlReader = new XmlReader<GraphApiCollectInterval>(fileStream))
				{
					interval = xmlReader.ReadEvent();
				}

			}
			catch (Exception e)
			{
				Trace.TraceError("Failed to read failed GraphApiCollectInterval by path : [{0}] " +
					"with exception [{1}]", filePath, e);
				return null;
			}

			string[] nameElements = Path.GetFileNameWithoutExtension(filePath).Split('_');
			// The file must carry the expected prefix, compared case-insensitively, and an Id
			// segment.
			if (interval == null || nameElements.Length < 2 ||
				string.Compare(nameElements[0], _failedIntervalFilePrefix, StringComparison.OrdinalIgnoreCase) != 0)
			{
				return null;
			}

			Guid fileIntervalId;
			// The Id in the name must equal the Id stored inside, so a renamed or copied file is
			// rejected.
			if (!GuidServices.TryParse(nameElements[1], out fileIntervalId) || fileIntervalId != interval.Id)
			{
				Trace.TraceWarning("GraphApiCollectInterval not found in repository : [" + filePath + "].");
				return null;
			}
			return interval;
		}

		/// <summary>
		/// Read all GraphApiCollectInterval from repository.
		/// </summary>
		/// <returns>List with all failed GraphApiCollectIntervals in repository.</returns>
		public List<GraphApiCollectInterval> ReadFailedIntervals()
		{
			var failedIntervals = new List<GraphApiCollectInterval>();
			string[] failedIntervalFiles = Directory.GetFiles(_directoryPath, 
				_failedIntervalFilePrefix + _failedIntervalFileNameSearchPattern);

			foreach (string failedIntervalFile in failedIntervalFiles)
			{
				// Directory.GetFiles already returns full paths, and Path.Combine keeps the second
				// path when it is rooted.
				string filePath = Path.Combine(_directoryPath, failedIntervalFile);
				GraphApiCollectInterval collectInterval = ReadInterval(filePath);


				if (collectInterval != null)
				{
					failedIntervals.Add(collectInterval);
				}
				else
				{
					// A file that cannot be read or does not match is deleted, so it is not
					// retried on the next read.
					FileHelper.DeleteFileSafe(filePath);
				}
			}
			return failedIntervals;
		}
	}
}
