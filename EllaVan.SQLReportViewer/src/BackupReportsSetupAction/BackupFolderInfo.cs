/*
 * Marks a folder as a backup by creating a hidden flag file inside it, and recognizes such folders
 * by looking for that file. Both methods use the same flag file name. Marking an already marked
 * folder only sets the Hidden attribute again.
 */
using System.IO;

namespace BackupReportsSetupAction
{
    public static class BackupFolderInfo
    {
        private static string flagFileName = "_backup_folder_flag_";
        public static bool IsBackup(string folder)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(folder);
            // The flag name is passed as the search pattern, so any match means the folder is
            // marked. DirectoryInfo.GetFiles throws if the folder does not exist.
            return dirInfo.GetFiles(BackupFolderInfo.flagFileName).Length > (0);
        }
        public static void MarkBackupFolder(string folder)
        {
            string flagFileName = GetFlagFileName(folder);
            FileInfo flagFile = new FileInfo(flagFileName);
            if (!(flagFile.Exists))
            {
                using (flagFile.Create()) { }
                // Refresh reloads the state FileInfo cached before the file existed, so the |=
                // below reads the new file's attributes.
                flagFile.Refresh();
            }
            flagFile.Attributes |= FileAttributes.Hidden;
        }
        private static string GetFlagFileName(string folder)
        {
            return Path.Combine(folder, BackupFolderInfo.flagFileName);
        }
    }

}
