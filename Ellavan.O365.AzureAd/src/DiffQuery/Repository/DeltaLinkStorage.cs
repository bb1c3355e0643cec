/*
 * Keeps the delta link of one diff-query resource as a text file in a working directory. Each
 * resource gets its own file-name prefix, so several storages can share one directory. Load
 * returns the main file's text, or an empty string when there is none. Save writes the new link to
 * a temporary file, copies any existing main file to an "incomplete" backup, and copies the
 * temporary file over the main one. It then removes the backup and the temporary file.
 */
using System;
using System.IO;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.AzureAd.DiffQuery.Repository
{
    public class DeltaLinkStorage
    {
        private readonly string _dirPath;
        private readonly string _filepath;
        private readonly string _temporaryFilepath;
        private readonly string _incompleteFilepath;
        private readonly Resource _queryResultType;

        /// <summary>
        /// Throws on a null or empty directory. The paths come from the prefix; for Users they are
        /// "Users_DeltaLink.txt", "Users_tDeltaLink.txt" and "Users_incompleteDeltaLink.txt".
        /// DirectoryObjects has an empty prefix name, so its main file is "_DeltaLink.txt".
        /// </summary>
        public DeltaLinkStorage(string directory, Resource diffQueryResultType = Resource.DirectoryObjects)
        {
            if (string.IsNullOrEmpty(directory))
            {
                throw new ArgumentException("Incomplete DiffQuery resource working directory path in Diff Query settings file");
            }

            this._dirPath = directory;
            this._queryResultType = diffQueryResultType;

            var prefix = GetFileNamePrefix(diffQueryResultType);

            var mainFile = prefix + "DeltaLink.txt";
            var temporaryFile = prefix + "t" + "DeltaLink.txt";
            var incompleteFile = prefix + "incomplete" + "DeltaLink.txt";

            this._filepath = Path.Combine(directory, mainFile);
            this._temporaryFilepath = Path.Combine(directory, temporaryFile);
            this._incompleteFilepath = Path.Combine(directory, incompleteFile);
        }

        public Resource QueryResultType
        {
            get { return this._queryResultType; }
        }

        private string GetFileNamePrefix(Resource diffQueryResultType)
        {
            return GetFileNamePrefixInternal(diffQueryResultType) + "_";
        }

        /// <summary>
        /// Any resource not listed here throws ArgumentOutOfRangeException, which makes the
        /// constructor fail for it.
        /// </summary>
        private string GetFileNamePrefixInternal(Resource diffQueryResultType)
        {
            switch (diffQueryResultType)
            {
                case Resource.Users:
                    return "Users";
                case Resource.Groups:
                    return "Groups";
                case Resource.UserMembership:
                    return "UserMembership";
                case Resource.GroupMembership:
                    return "GroupMembership";
                case Resource.Applications:
                    return "Applications";
                case Resource.DirectoryObjects:
                    return string.Empty;
                default:
                    throw new ArgumentOutOfRangeException("diffQueryResultType", diffQueryResultType, null);
            }
        }

        /// <summary>
        /// The file is opened with FileShare.Read, so other readers can open it at the same time
        /// while writers are refused.
        /// </summary>
        public string Load()
        {
            if (!File.Exists(_filepath))
            {
                return string.Empty;
            }

            using (var fs = new FileStream(_filepath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var sr = new StreamReader(fs))
            {
                return sr.ReadToEnd();
            }
        }

        public void Save(string deltaLink)
        {
            // saving with backup saving

            if (!Directory.Exists(_dirPath))
            {
                Directory.CreateDirectory(_dirPath);
            }

            // FileMode.Create truncates a temporary file left over from an earlier Save that did
            // not finish.
            using (var fs = new FileStream(this._temporaryFilepath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
            using (var sw = new StreamWriter(fs))
            {
                sw.Write(deltaLink);
            }

            var mainFileExist = File.Exists(this._filepath);
            // The previous link is copied aside before the main file is overwritten, so if the
            // copy below throws, the old value still exists in the incomplete file.
            if (mainFileExist)
            {
                File.Copy(_filepath, _incompleteFilepath, true);
            }

            File.Copy(_temporaryFilepath, _filepath, true);

            // The backup is deleted only when this call created it.
            if (mainFileExist)
            {
                FileHelper.DeleteFileSafe(_incompleteFilepath);
            }

            FileHelper.DeleteFileSafe(_temporaryFilepath);
        }
    }
}
