/*
 * Locates the folders that hold list files. The base data folder is resolved through
 * CollectorPathsProviderHelper using the product code and cached in a static field. Subfolders for
 * omit lists, rules or data, and optionally a managed object, are joined under it.
 * GetEllaVanFileFolder serves only omit lists: it looks for the file in the managed object's
 * folder, then in the install path read from the registry, and returns the first folder where the
 * file exists or an empty string.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Ellavan.Auditing.Helpers;
using Ellavan.Common.Configuration;
using Ellavan.Common.Registry;
using Ellavan.Common.DataPathResolver;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.AuditCoreHelpers;
using Ellavan.Common;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common.EllavanLists
{
    public  class FileFolderOperations
    {
        /// <summary>
        /// Shared by all callers and filled by the first call that resolves a non-empty path; if
        /// the resolver yields nothing it stays empty, so resolution is tried again on the next
        /// call.
        /// </summary>
        static string _pathToDataFolder;
        /// <summary>
        /// Replaces any spaces left in an encoded managed-object name with their URL escape.
        /// </summary>
        private static string SOMECHAR = @"%20";

        public static string GetEllaVanFileFolder(eSessionProvider provider, EllaVanFolders ellavanFolder, string managedObject, string filename)
        {
            // Any other folder kind throws instead of returning a path.
            if (ellavanFolder == EllaVanFolders.OmitLists)
            {
                string filefolder = string.Empty;

                try
                {
                    //file Name wothout full path
                    if (!string.IsNullOrEmpty(managedObject))
                    {
                        // The name is used unencoded here. Any failure building the path is only
                        // logged, which leaves filefolder empty so the install-path fallback still
                        // runs.
                        var foldPath = GetDataFolderForManagedObject(provider, ellavanFolder, managedObject);

                        filefolder = foldPath;

                        filename = CheckWrongFilename(filename);
                    }
                }
                catch (Exception)
                {
                    Trace.TraceWarning("Cannot get " + filename + " because " + managedObject + " isn't managed. Checking default Path...");
                }

                // With filefolder empty this checks the bare file name against the process's
                // current directory.
                if (System.IO.File.Exists(Path.Combine(filefolder, filename)))
                    return filefolder;
                else
                {
                    // Empty when the registry holds no install location, in which case this check
                    // also falls back to a relative name.
                    filefolder = GetProviderIntallPath();
                    //INSTALL\bin\data\ - removing extra "\"
                    filename = CheckWrongFilename(filename);
                    if (System.IO.File.Exists(Path.Combine(filefolder, filename)))
                        return filefolder;
                }

                Trace.TraceError("Cannot get {0}, from providers folders and the ManagedObject isn't under management or the file doesn't exist", filename);
                // An empty string means not found, and callers that join it with the file name end
                // up with a relative path.
                return string.Empty; //category with specified fileName not exists or it's file doesn't exist
            }
            else
                throw new Exception("Wrong type of folder should be Watchlists");
        }
        public static string GetDataFolderForManagedObject(eSessionProvider provider, EllaVanFolders ellavanFolder, string managedObject)
        {
            return GetDataFolderForManagedObject(provider, ellavanFolder, managedObject, false);
        }


        public static string GetDataFolderForManagedObject(eSessionProvider provider, EllaVanFolders ellavanFolder, string managedObject, Boolean encoded)
        {
            var finalPath = string.Empty;
            finalPath = GetDefaultDataFolder(provider, ellavanFolder);

            // With encoded set, the name is escaped as in ConvertNormalToEncodedManObjName before
            // joining; an empty managed object yields the base subfolder itself.
            if (!string.IsNullOrEmpty(managedObject))
            {
                if (encoded)
                    managedObject = ConvertNormalToEncodedManObjName(managedObject);

                finalPath = Path.Combine(finalPath, managedObject);
            }

            return finalPath;

        }

        public static string GetDefaultDataFolder(eSessionProvider prov, EllaVanFolders ellavanFolder)
        {
            string subFolder = string.Empty;
            // Maps each supported folder kind to its subfolder name; any other value throws.
            switch(ellavanFolder)
            {
                case EllaVanFolders.OmitLists:
                    subFolder = "OmitLists";
                    break;
                case EllaVanFolders.Rules:
                    subFolder = "Rules";
                    break;
                case EllaVanFolders.Data:
                    subFolder = "Data";
                    break;
                default:
                    throw new Exception("Wrong type of folder should be OmitLists, Rules or Data");


            }
               
            return GetDefaultDataFolder(prov, subFolder);
        }


        public static string GetDefaultDataFolder(eSessionProvider prov, string subFolder)
        {

            var path = GetActiveDirectoryChangeReporterFolderPath();

            return Path.Combine(path, subFolder);
        }

        public static string GetActiveDirectoryChangeReporterFolderPath()
        {
           
            if (string.IsNullOrEmpty(_pathToDataFolder))
            {
                // The resolver handed to the action must be an IDataPathResolver or the cast
                // throws; the lambda writes straight into the static cache.
                CollectorPathsProviderHelper.ExecuteAction(
                    action:
                        x => _pathToDataFolder = ((IDataPathResolver)x).ResolveDataPath(
                            pathToResolve: GetProviderProductCode()));
            }

            return _pathToDataFolder;
        }

        /// <summary>The product code the registry settings are kept under (RegistrySettingsManager); hidden in the
        /// product, it holds its own name as text.</summary>
        public const string ProductCode = "ProductCode";

        public static string GetProviderProductCode()
        {
            // The same code keys both the data-path resolution and the registry lookup of the
            // install path.
            return "ADCR";
        }

        public static string ConvertNormalToEncodedManObjName(string moname)
        {
            // XML-encodes the name, escapes it with AD_Utils, then replaces any remaining spaces.
            return AD_Utils.EscapeString(XmlConvert.EncodeName(moname)).Replace(" ", SOMECHAR);
        }

       
        /// <summary>
        /// file Name without full path
        /// </summary>
        /// <param name="filename"></param>

        private static string CheckWrongFilename(string filename)
        {
            // Path.Combine treats a name with a leading backslash as rooted and discards the
            // folder, so that backslash is removed.
            if (filename.StartsWith(@"\"))
                filename = filename.Substring(1);
            if (filename.StartsWith(@"bin\"))
                filename = filename.Substring(2);

            return filename;
        }

        public static string GetProviderIntallPath()
        {
            return GetProviderRegistryPath(GetProviderProductCode());
        }

        public static string GetProviderRegistryPath(string productcode)
        {
            var path = string.Empty;
            var key = DB_Utils.GetRegistryDBSetting(String.Empty, productcode, ADReporterSettingsNames.InstalledImage);
            // A missing setting leaves the path empty instead of throwing.
            if (key != null)
            {
                path = key.ToString();
            }
            return path;
        }
    }
}
