/*
 * Tracks one session's files. LoadFile sends a saved session-info path to XML deserialization,
 * which turns on resuming, and records any other path as a temporary file. Size queries and chunk
 * reads are allowed only for recorded temporary files. Cleanup deletes both kinds from disk and
 * clears the resume flag.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using UAVR.Common;
using UAVR.Common.Helpers;
using System.IO;

internal sealed class SessionManager
{
    private List<string> _files;
    private SessionInfo _info;
    private bool _resume;
    private string infoFile;

    public SessionManager()
    {
        _files = new List<string>();
    }

    public void LoadFile(string fileName)
    {
        // The comparison is exact and case-sensitive, so an extension that differs only in case is
        // recorded as a temporary file.
        if (Path.GetExtension(fileName) == Constants.SessionInfoFileExtension)
        {
            // The path is kept even if deserialization fails, so Cleanup still deletes it.
            infoFile = fileName;

            try
            {
                _info = SerializationHelper.XmlFile2Obj<SessionInfo>(fileName);
                _resume = true;
            }
            catch (Exception e)
            {
                // A file that cannot be deserialized is logged, and the resume flag is not set.
                AppLoggers.ErrorLogger.Error(string.Format("Failed to restore session from \"{0}\": {1}", fileName, e));
            }
        }
        else
        {
            _files.Add(fileName);
        }
    }

    public void Cleanup()
    {
        foreach (var file in _files)
        {
            File.Delete(file);
        }

        _files.Clear();

        if (!string.IsNullOrEmpty(infoFile))
        {
            File.Delete(infoFile);
        }

        _resume = false;
    }

    public SessionInfo GetSessionInfo()
    {
        return _info;
    }

    public IEnumerable<string> GetTempFiles()
    {
        return _files;
    }

    public SessionFileInfo GetFileInfo(string fileName)
    {
        // Only paths recorded through LoadFile are described, and unknown names yield null.
        if (_files.Contains(fileName))
        {
            var file = new AgentFileHelper(fileName);
            return new SessionFileInfo
            {
                fileName = file.GetRelativePath(),
                fileSize = file.GetFileSize()
            };
        }

        return null;
    }
    public int ReadFileChunk(string filename, long offset, int count, out byte[] buffer)
    {
        buffer = null;
        // An unrecorded path reads nothing, so the buffer stays null and 0 is returned.
        if (!_files.Contains(filename))
        {
            return 0;
        }
        var file = new AgentFileHelper(filename);
        return file.ReadFile(offset, count, out buffer);
    }

    public bool HasSession()
    {
        return _resume;
    }
}
