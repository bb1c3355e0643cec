/*
 * Reads and writes InitialDataCollectionSettings as XML in "BaseLineDataCollection.settings"
 * inside a directory fixed at construction. TryLoad reports failure by returning false and logging
 * the reason, without throwing. Save ignores null data and lets write exceptions propagate to the
 * caller. Each call creates its own SerializableObjectStorage and disposes it before returning.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.AzureAd
{
	internal class InitialDataCollectionSettingsStorage
	{
		private const string InitialDataCollectionSettingsFileName = "BaseLineDataCollection.settings";

		private readonly string _directoryPath;

		public InitialDataCollectionSettingsStorage(string directoryPath)
		{
			// Null or empty directories are rejected here, so Path.Combine later always has a
			// directory to work with. A directory made only of whitespace still passes this check.
			if (string.IsNullOrEmpty(directoryPath))
			{
				throw new ArgumentException("Directory was not specified.", nameof(directoryPath));
			}

			_directoryPath = directoryPath;
		}

		/// <summary>
		/// Try to load last collect settings from file.
		/// </summary>
		/// <param name="data">Details about collect in case of success.</param>
		/// <returns>True if collect settings was successfully read, otherwise false.</returns>
		public bool TryLoad(out InitialDataCollectionSettings data)
		{
			string filePath = null;
			// data is set to null up front, so it is null on every path that returns false.
			data = null;

			try
			{
				Trace.TraceInformation("Reading Initial Data Collection settings from [{0}].",
					_directoryPath ?? string.Empty);

				filePath = Path.Combine(_directoryPath, InitialDataCollectionSettingsFileName);

				// A zero-length file is treated the same as a missing one, so no deserialization
				// is attempted on it.
				if (!File.Exists(filePath) || new FileInfo(filePath).Length == 0)
				{
					Trace.TraceInformation("Failed to load Initial Data Collection settings from [{0}].",
						filePath ?? string.Empty);

					return false;
				}

				using (var s = GetDataStorage(filePath))
				{
					data = s.Read();
				}

				Trace.TraceInformation("Successfully Loaded Initial Data Collection settings from [{0}] : [{1}].",
					_directoryPath  ?? string.Empty, data);

				return true;
			}
			catch (Exception e)
			{
				Trace.TraceError("Failed to read Initial Data Collection settings from [{0}] because of : [{1}]",
					_directoryPath  ?? string.Empty, e.ToString());
				return false;
			}
		}

		/// <summary>
		/// Save last collect settings to the file in the repository directory.
		/// </summary>
		public void Save(InitialDataCollectionSettings data)
		{
			// Null data is skipped silently, and any existing file is left unchanged.
			if (data == null)
			{
				return;
			}

			var filePath = Path.Combine(_directoryPath, InitialDataCollectionSettingsFileName);

			Trace.TraceInformation("Saving Initial Data Collection settings to [{0}] : [{1}].",
				filePath ?? string.Empty, data);

			using (var s = GetDataStorage(filePath))
			{
				s.Write(data);
			}
		}

		private SerializableObjectStorage<InitialDataCollectionSettings> GetDataStorage(string path)
		{

			string filePath = path;
			return new SerializableObjectStorage<InitialDataCollectionSettings>(filePath, new XmlObjectSerializer<InitialDataCollectionSettings>());
		}
	}
}
