/*
 * Searches a directory tree depth-first for the first folder that holds a fixed identification
 * file whose path the caller's predicate accepts. FindFile stores the predicate in a field, so two
 * concurrent searches on one instance would overwrite each other's predicate.
 */
using System;
using System.IO;
using System.Linq;

internal sealed class DirectoryFileLocator
{
    private Func<string, bool> underFolderAction;
    public string FindFile(string rootDir, Func<string, bool> underFolderAction)
    {
        this.underFolderAction = underFolderAction;
        return GetFolder(rootDir);
    }

    private string GetFolder(string rootDir)
    {
        if((FileExists(rootDir) == true)
            && (IsTargetFolder(rootDir) == true))
            return rootDir;

        // Children are searched lazily in the order returned, and FirstOrDefault stops at the
        // first non-empty result; the result is null when no subtree matches.
        string[] childrenFolders = Directory.GetDirectories(rootDir);
        string foundFolder = childrenFolders
            .Select(child => GetFolder(child))
            .FirstOrDefault(folder => !string.IsNullOrEmpty(folder));

        return foundFolder;
    }

    private bool IsTargetFolder(string folder)
    {
        return underFolderAction(GetIdentificationFilePath(folder));
    }

    private bool FileExists(string folder)
    {
        return File.Exists(GetIdentificationFilePath(folder));
    }

    private string GetIdentificationFilePath(string folder)
    {
        return Path.Combine(folder, LocalizedResources.LocalizedString56());
    }
}
