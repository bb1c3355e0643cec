/*
 * Saves and loads a domain's schema object container as a compressed serialized file in the
 * application's data folder. SaveList and LoadData both locate the file through GetFileFullPath,
 * which builds the file name from the domain, while IsDefinitions only tests whether that file
 * exists. Loading never returns null: a missing or unreadable file yields an empty container.
 */
using System;
using System.Text;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.IO;
using System.IO;
using Ellavan.ADA.Common.ADChange.Security;
using System.Diagnostics;
using Ellavan.ADA.Common.Audit;
using Ellavan.ADA.Common.BackgroundRoutine;
using Ellavan.ADA.Common.ADChange.Probe;
using System.Runtime.Serialization.Formatters.Binary;
using Ellavan.ADA.Common.IO.Serialization;
using System.DirectoryServices;
using Ellavan.ADA.Common.Configurations.Schema;
using Ellavan.ADA.Common.ADChange.ADSearch;

namespace Ellavan.ADA.Common.Configurations.Schema
{
    public class SchemaFileLoader
    {
        static readonly string ListFolderName = "ActiveDirectorySchema";
        static readonly string ExtensionName = ".dat";


        /// <summary>
        /// Returns data folder, then ActiveDirectorySchema, then the domain as a subfolder.
        /// GetFileFullPath places the file directly in ActiveDirectorySchema instead, so this
        /// directory is not where SaveList writes.
        /// </summary>
        public static string GetSchemaCacheDirectory(string domain)
        {
            var at = Path.Combine(FileFolderOperations.GetDefaultDataFolder(eSessionProvider.espADCR, EllaVanFolders.Data), ListFolderName);

            return Path.Combine(at, domain);
        }
        
        public bool SaveList(string domain, SchemaObjectsContainer container)
        {
            var filePath = GetFileFullPath(domain);

            // Directory creation sits outside the try, so a failure there throws rather than
            // returning false.
            if (!Directory.Exists(Path.GetDirectoryName(filePath)))
            {
                DirectoryHelper.CreateDirectory(Path.GetDirectoryName(filePath));
            }

            var sos = new SerializableObjectStorage<SchemaObjectsContainer>(filePath);

            try
            {
                sos.Save(container);
                // Compression runs after the save, on the same path; an exception from either step
                // returns false.
                IO.FileCompressionServices.Compess(filePath);
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Cannot to save schema container. \r\n {0}", ex.ToString());
                return false;
            }
        }

        public SchemaObjectsContainer LoadData(string domain)
        {
            var filePath = GetFileFullPath(domain);
            SchemaObjectsContainer loaded = null;
            if (File.Exists(filePath))
            {
                try
                {
                    System.Diagnostics.Trace.TraceInformation("Loading schema objects container from {0}", filePath);
                    // Unlike SaveList, reading goes through a deserialization binder. Any failure
                    // is logged and then handled the same as a missing file.
                    var sos = new SerializableObjectStorage<SchemaObjectsContainer>(new Common.IO.Serialization.AssemblyDeserializationBinder(), filePath);
                    loaded = sos.Load();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError("Cannot to load schema container. \r\n {0}", ex.ToString());
                }
            }

            // A null result from Load also falls through to a new empty container.
            if (loaded != null)
            {
                return loaded;
            }
            else
            {
                return new SchemaObjectsContainer();
            }
        }

        /// <summary>
        /// Returns true when the file exists, even if it cannot be loaded.
        /// </summary>
        public bool IsDefinitions(string domain)
        {
            return File.Exists(GetFileFullPath(domain));
        }



        private string GetFileFullPath(string domain)
        {
            System.Diagnostics.Trace.TraceInformation(@"System\ADCR_Main\Data", domain);
            var dataPath = FileFolderOperations.GetDefaultDataFolder(eSessionProvider.espADCR, EllaVanFolders.Data);
            System.Diagnostics.Trace.TraceInformation(ResourceStrings.GetString(-1403032240), dataPath);
            var path = Path.Combine(dataPath, ListFolderName);
            System.Diagnostics.Trace.TraceInformation("Cache dir for schema is: {0}", path);

            // The domain is embedded in the file name, the name goes through
            // ConvertNormalToEncodedManObjName, and ".dat" is appended after combining it with the
            // folder.
            var basePath = FileFolderOperations.ConvertNormalToEncodedManObjName(string.Format("schemaDefinitionContainer.{0}", domain));
            System.Diagnostics.Trace.TraceInformation("Cache File name for schema is: {0}", basePath);

            System.Diagnostics.Trace.TraceInformation("Cache Full path for schema is: {0}", Path.Combine(path, basePath) + ExtensionName);

            return Path.Combine(path, basePath) + ExtensionName;
        }
    }//SchemaFileLoader
}
