/*
 * Persists and reloads small state files with BinaryFormatter: TempFile objects guarded by a
 * per-path named instance, and byte-array cookies whose deserialization is limited by a binder to
 * byte data. It also lists *.eve event files in a folder and keeps those whose time range lies
 * after a given date, and picks the two latest snapshot dates from a shared helper. TempFile
 * failures are only traced, while cookie failures are traced and then rethrown to the caller.
 */
using Ellavan.ADA.Common.EventFileEngine;
using Ellavan.ADA.Common.IO.Serialization;
using Ellavan.ADA.Common.Settings;
using Ellavan.Common.Services.Threading;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;


namespace Ellavan.ADA.Common
{
    public class FileFunctions
    {
        /// <summary>
        /// Fixed cookie identifiers for the domain, configuration and schema partitions; each
        /// getter returns the same constant string every time.
        /// </summary>
        public static string DomainPartitionCookie { get { return "cookie_domain"; } }
        public static string ConfigurationPartitionCookie { get { return "cookie_configuration"; } }
        public static string SchemaPartitionCookie { get { return "cookie_schema"; } }
        public const string DataCollectionSettingsFileName = "tempfile.tmp";

        /// <summary>
        /// Builds the name shared by SerializeTempFile and DeserializeTempFile from the string hash
        /// of the path, so equal paths map to the same name; a null or empty path gives
        /// ADCR_Mutex0.
        /// </summary>
        private static string GetMutexName(string location)
        {
            string prefix = "ADCR_Mutex";
            int hash = string.IsNullOrEmpty(location) ? 0 : location.GetHashCode();
            string mutexName = prefix + hash.ToString();
            return mutexName;
        }
        public static void SerializeTempFile(TempFile tfTempFile)
        {
            try
            {
                // A TempFile without a location is silently not written.
                if (!string.IsNullOrEmpty(tfTempFile.Location))
                {
                    using (SingleInstance sinstance = new SingleInstance(GetMutexName(tfTempFile.Location)))
                    {
                        // Requests the per-path instance with an infinite timeout before writing;
                        // DeserializeTempFile uses the same name for the same path.
                        sinstance.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);
                        // FileMode.Create truncates any earlier content, so the file holds only
                        // this serialization.
                        using (FileStream fs = new FileStream(tfTempFile.Location, FileMode.Create))
                        {
                            BinaryFormatter bf = new BinaryFormatter();
                            bf.Serialize(fs, tfTempFile);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is traced and swallowed, so the caller gets no signal that nothing
                // was written.
                System.Diagnostics.Trace.TraceError("Can't serialize tempFile object - " + ex.Message);
                return;
            }
        }

        /// <summary>
        /// Loads a TempFile from the given path into the ref argument; when the file is missing or
        /// reading fails, the argument keeps the value the caller passed in.
        /// </summary>
        public static void DeserializeTempFile(ref TempFile tfTempFile, string location)
        {
            try
            {
                using (var singleInstance = new SingleInstance(GetMutexName(location)))
                {
                    singleInstance.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);
                    if (File.Exists(location))
                    {
                        BinaryFormatter formatter = new BinaryFormatter();
                        formatter.Binder = new ADCRDeserializationBinder();
                        FileStream fs = new FileStream(location, FileMode.Open, FileAccess.Read, FileShare.Read);
                        tfTempFile = (TempFile)(formatter.Deserialize(fs));
                        // Location is overwritten with the path actually read, so a later
                        // SerializeTempFile writes back to this same file even if the stored value
                        // differed.
                        tfTempFile.Location = location;
                        fs.Dispose();
                    }
                    else
                        System.Diagnostics.Trace.TraceInformation("TempFile does not exist...");
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Can't deserialize tempFile object - " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the byte array as one serialized object; any error is traced with its stack and
        /// rethrown.
        /// </summary>
        public static void SetCookie(byte[] cookie, string sSavePath)
        {
            try
            {
                BinaryFormatter formatter = new BinaryFormatter();
                FileStream fs = new FileStream(sSavePath, FileMode.OpenOrCreate);
                formatter.Serialize(fs, cookie);
                fs.Dispose();
            }
            catch (Exception ex)
            {
                Trace.TraceError("Cannot save cookie: {0}{1}", ex.Message, ex.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Reads a cookie written by SetCookie; a zero-length file yields null, while a missing
        /// file or unexpected content is traced and rethrown.
        /// </summary>
        public static byte[] GetCookie(string sSavePath)
        {
            byte[] retval = null;
            try
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Binder = new CookieBinder();
                FileStream fs = new FileStream(sSavePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                if (fs.Length > 0)
                    retval = (byte[])(formatter.Deserialize(fs));
                else
                    retval = null;
                fs.Dispose();
            }
            catch (Exception ex)
            {
                Trace.TraceError("Cannot load cookie!", ex.Message, ex.StackTrace);
                throw;
            }
            return retval;
        }

        /// <summary>
        /// Lets only byte[] and byte through deserialization: returning null hands resolution back
        /// to the formatter's default binding, and any other type name throws
        /// SerializationException, which aborts GetCookie.
        /// </summary>
        private sealed class CookieBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(byte[]).FullName || typeName == typeof(byte).FullName)
                    return null;
                throw new SerializationException("Unexpected type in cookie file: " + typeName);
            }
        }

        /// <summary>
        /// Lists *.eve files directly in the folder, not in subfolders; Directory.GetFiles throws
        /// if the folder does not exist.
        /// </summary>
        private static String[] GetConfigBackupFiles(string sFullPath)
        {
            var files = Directory.GetFiles(sFullPath, "*.eve", SearchOption.TopDirectoryOnly);
            return files;
        }


        /// <summary>
        /// Takes the last entry of the helper's list as the latest snapshot and the one before it
        /// as the previous one, e.g. [d1, d2, d3] gives dtLast = d3 and dtBeforeLast = d2.
        /// </summary>
        public static void GetSnapshotsDateTime(String sDataPath, out DateTime dtLast, out DateTime dtBeforeLast)
        {
            List<DateTime> dtAvailableSnapshots = ADSnaps_Shared_functions.GetAvailableSnapshots(sDataPath);

            // With a single snapshot it goes into dtBeforeLast and dtLast stays MinValue, so
            // MinValue in dtLast marks that only one snapshot exists.
            if (dtAvailableSnapshots.Count == 1)
            {
                dtLast = DateTime.MinValue;
                dtBeforeLast = dtAvailableSnapshots[0];
            }
            else if (dtAvailableSnapshots.Count > 1)
            {
                dtLast = dtAvailableSnapshots[dtAvailableSnapshots.Count - 1];
                dtBeforeLast = dtAvailableSnapshots[dtAvailableSnapshots.Count - 2];
            }
            else
            {
                // No snapshots: both outputs are MinValue.
                dtBeforeLast = DateTime.MinValue;
                dtLast = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Returns an array the same length as the input, with the kept paths packed at the front
        /// and the remaining slots left as String.Empty; a file is kept only when both its StartDT
        /// and EndDT are later than borderDate.
        /// </summary>
        private static String[] GetConfigBackupFilesOlderThen(String[] filesToProceed, DateTime borderDate)
        {
            string[] retListFiles = null;
            try
            {
                retListFiles = new String[filesToProceed.Length];
                for (var idx = 0; idx < retListFiles.Length; idx++)
                {
                    retListFiles[idx] = String.Empty;
                }
                var idx2 = 0;
                foreach (String file in filesToProceed)
                {
                    var fileInfo = new EllaVanEventFile(file);
                    // For a borderDate of 10:00, a file spanning 11:00 to 12:00 is kept, while one
                    // spanning 09:00 to 11:00 is not.
                    if (fileInfo.StartDT > borderDate && fileInfo.EndDT > borderDate)
                    {
                        retListFiles[idx2] = file;
                        idx2++;
                    }
                }
                return retListFiles;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Catch exception in GetConfigBackupFilesOlderThen: {0} - {1}", new object[] { ex.Message, ex.StackTrace });
                // If reading any file fails, the unfiltered input array is returned instead of a
                // partial result.
                return filesToProceed;
            }
        }

        /// <summary>
        /// Returns null when dtFrom is MinValue; otherwise returns the folder's *.eve files
        /// filtered against dtFrom, padded at the end with empty strings.
        /// </summary>
        public static String[] GetEventLogNames(String sFullPath, DateTime dtFrom, DateTime dtTo)
        {
            String[] foundFilesList = null;
            if (dtFrom != DateTime.MinValue)
            {
                foundFilesList = GetConfigBackupFiles(sFullPath);
                foundFilesList = GetConfigBackupFilesOlderThen(foundFilesList, dtFrom);
            }
            return foundFilesList;
        }

        /// <summary>
        /// Creates an empty file, truncating any existing one to zero length, and closes it at
        /// once.
        /// </summary>
        public static void SafeFileCreate(String filename)
        {
            using (var s = new FileStream(filename, FileMode.Create))
            {
            }
        }
    }
}
