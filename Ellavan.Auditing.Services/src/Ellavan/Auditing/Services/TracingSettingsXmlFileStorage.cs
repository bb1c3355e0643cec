namespace Ellavan.Auditing.Services
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using Ellavan.Common.Services;
	using Ellavan.Common.Services.IO;

	/// <summary> Tracing settings storage to *.xml file. </summary>
	public class TracingSettingsXmlFileStorage
	{
		/// <summary> Tries to load settings. </summary>
		/// <param name="directory"> Specifies directory with settings file (TracingSettings.cfg). </param>
		/// <param name="tracingSettings"> Output tracing settings. </param>
		/// <returns> Returns true if settings file exists and can be loaded, else - false. </returns>
		/// <exception cref="ArgumentException"> directory is null or empty. </exception>
		public static bool TryLoad(string directory, out TracingSettings tracingSettings)
		{
			// The argument check sits outside the try, so this exception reaches the caller while
			// all later failures return false.
			if (String.IsNullOrEmpty(directory)) throw new ArgumentException(@"Value cannot be null or empty.", "directory");

			tracingSettings = null;
			try
			{
				Trace.TraceInformation("Reading tracing settings from {0}", directory ?? string.Empty);
				if (!Directory.Exists(directory))
				{
					Trace.TraceInformation("Directory {0} does not exist", directory ?? string.Empty);
					return false;
				}

				string fileName = Path.Combine(directory, SharedFileNames.TracingSettings);
				// A zero-length file counts as missing so it is not passed to the XML reader.
				if (!File.Exists(fileName) || new FileInfo(fileName).Length == 0)
				{
					Trace.TraceInformation("File {0} does not exist or empty", fileName ?? string.Empty);
					return false;
				}

				// A read or parse failure falls through to the catch and returns false with
				// settings left null.
				tracingSettings = GetTracingSetting(fileName);

				Trace.TraceInformation("Tracing settings were successfully read from {0}", directory ?? string.Empty);
				return true;
			}
			catch (Exception e)
			{
				Trace.TraceError("Error on loading tracing settings. Directory: {0}. Details:\r\n{1}", directory ?? string.Empty, e.ToString());
				return false;
			}
		}

		/// <summary> Loads settings from *.xml file. </summary>
		/// <param name="directory"> Directory where *.xml file should be stored. </param>
		/// <returns> Tracing settings. </returns>
		/// <exception cref="ArgumentException"> directory is null or empty. </exception>
		public static TracingSettings Load(string directory)
		{
			// Unlike TryLoad this throws on any missing file or parse error.
			if (string.IsNullOrEmpty(directory))
			{
				throw new ArgumentException(@"Value cannot be null or empty.", "directory");
			}

			var tracingSettings = GetTracingSetting(Path.Combine(directory, SharedFileNames.TracingSettings));
			return tracingSettings;
		}

		private static TracingSettings GetTracingSetting(string fileName)
		{
			var tracingSettings = new SerializableObjectStorage<TracingSettings>(fileName, new XmlObjectSerializer<TracingSettings>()).Read();
			return tracingSettings;
		}

		/// <summary> Writes *.xml file with tracing settings to specified directory. </summary>
		/// <param name="directory"> Directory where *.xml file should be stored. </param>
		public static void Write(string directory)
		{
			// Always writes default values, overwriting whatever settings file is already there.
			var tracingSettings = TracingSettingsFactory.CreateDefaultTracingSettings();
			new SerializableObjectStorage<TracingSettings>(Path.Combine(directory, SharedFileNames.TracingSettings), new XmlObjectSerializer<TracingSettings>())
				.Write(tracingSettings);
		}
	}
}
