/*
 * Hands out readers over per-schema-object CSV files and produces those files from a snapshot
 * file. A reader starts from a cookie, and when that cookie's schema object is exhausted the
 * manager moves to the next one at position 0. Extraction streams the snapshot's extracted text,
 * line by line, through EffectivePermissionsReader into an EffectivePermissionsLoader built on the
 * destination folder.
 */
using Ellavan.Auditing.Services;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.IO;
using System;
using System.Diagnostics;
using System.IO;

namespace Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions
{
    public class EffectivePermissionsManager
    {
        public static IEffectivePermissionsReader GetEffectivePermissionsReader(
            EffectivePermissionsSchema schemaObjects, string filesDirectory, string domainName, Guid domainId)
        {
            System.Diagnostics.Trace.TraceInformation("Trying to get efective permission report reader. Start schema object = " + schemaObjects.ToString()
                + ", file prefix =" + filesDirectory);
            // Only the schema object, domain name and scope id come from the arguments; BatchSize
            // falls back to the cookie default of 1000.
            EffectivePermissionsCookie cookie = new EffectivePermissionsCookie
            {
                FilePosition = 0,
                SchemaObject = schemaObjects,
                DomainName = domainName,
                ScopeItemId = domainId
            };
            return new CsvEffectivePermissionsReader(cookie, filesDirectory);
        }

        public static IEffectivePermissionsReader GetEffectivePermissionsReader(
            EffectivePermissionsCookie effectivePermissionsCookie, string tempFilesDirectory)
        {
            Trace.TraceInformation("Trying to get efective permission report reader. Start cookie = " + effectivePermissionsCookie.ToString()
                + ", filesDirectory =" + tempFilesDirectory);
            CsvEffectivePermissionsReader reportReader = new CsvEffectivePermissionsReader(effectivePermissionsCookie, tempFilesDirectory);
            // Example: schema value 2 with 5 schemas gives 3, so an exhausted reader is replaced
            // by a fresh one for schema 3 at position 0. On the last schema (4 of 5) the exhausted
            // reader itself is returned. At most one step is taken per call, and fields such as Id
            // and BatchSize are not carried over.
            int currentSchemaObject = (int)effectivePermissionsCookie.SchemaObject + 1;
            if (reportReader.IsEndOfStream && SchemaTables.GetSchemaCount() > currentSchemaObject)
                return GetEffectivePermissionsReader((EffectivePermissionsSchema)currentSchemaObject,
                    tempFilesDirectory, effectivePermissionsCookie.DomainName, effectivePermissionsCookie.ScopeItemId);

            return reportReader;
        }

        public static void SaveEffectivePermissionsFromSitFile(
            string sourceSitFilePath, string destinationFolderPath, ScopeCommonSettings scopeSettings)
        {
            Trace.TraceInformation("Trying to extract effective permission files from sit. File: " + 
                sourceSitFilePath + " folder: " + destinationFolderPath);
            using (SnapshotFileProvider sitFile = new SnapshotFileProvider(sourceSitFilePath, destinationFolderPath, scopeSettings.Name))
            {
                EffectivePermissionsReader permissionsReader = new EffectivePermissionsReader(sitFile, scopeSettings);
                // Reading ExtractedFileStream extracts on first use; this second stream on the
                // same path has DeleteOnClose, so the extracted file is removed when it closes,
                // before the provider is disposed.
                using (FileStream sourceFile = new FileStream(sitFile.ExtractedFileStream.Name, FileMode.Open, FileAccess.Read,
                    FileShare.Read| FileShare.Delete, 4096, FileOptions.DeleteOnClose))
                using (StreamReader textReader = new StreamReader(sourceFile))
                using (EffectivePermissionsLoader permissionsLoader = new EffectivePermissionsLoader(destinationFolderPath))
                {
                    // Columns are set up before any row is applied, and the first line is dropped
                    // as a header.
                    permissionsLoader.InitializeColumns();
                    ReadHeaderRow(textReader);
                    while (!textReader.EndOfStream)
                    {
                        string textLine = textReader.ReadLine();
                        permissionsLoader.ApplyValues(permissionsReader.GetEffectivePermissions(textLine));
                    }
                }
            }

            Trace.TraceInformation("Extracting finished");
        }

        /// <summary>
        /// True only when every schema table name has a matching .csv file in the folder; the first
        /// missing one returns false.
        /// </summary>
        public static bool IsEffectivePermissionsFilesExist(string filesFolderPath)
        {
            foreach (var tableName in EffectivePermissionsSchemaObjectConst.SchemaObjectsTableName)
            {
                if (!File.Exists(Path.Combine(filesFolderPath, tableName + ".csv")))
                    return false;
            }
            return true;
        }

        #region Helper

        static void ReadHeaderRow(StreamReader textreader)
        {
            string line = textreader.ReadLine();
        }

        #endregion
    }

}
