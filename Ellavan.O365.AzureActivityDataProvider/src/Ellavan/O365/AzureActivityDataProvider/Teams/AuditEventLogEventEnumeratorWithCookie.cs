/*
 * Replays audit events of type T from the repository's XML event files one at a time and records a
 * resume point after each event. On the first MoveNext, Init selects the files. When a cookie is
 * set, Init reads forward to the event whose Id matches the cookie, so enumeration continues just
 * after it; if no event matches, it starts again at the first selected file. MoveNext then reads
 * events file by file and opens a new XmlReader whenever one file runs out. SetCookie copies each
 * returned event's Id and TimeWritten into LastCookie, which the caller can store.
 */
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.ManagementApi;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ellavan.O365.AzureActivityDataProvider.Teams
{
    public class AuditEventLogEventEnumeratorWithCookie<T> : IEnumerator<T> where T : AuditLogEvent
    {
        readonly IEventFileRepositoryManager _repositoryManager;
        IEnumerator<FileStream> _fileStreamEnumerator;
        XmlReader<T> _xmlReader;
        bool _isInitialized;
        /// <summary>
        /// Null means every file is read; otherwise From limits the files and Id marks the last
        /// event already delivered. SetCookie updates this object in place, so a cookie passed to
        /// the constructor changes as events are read.
        /// </summary>
        TeamsCookie _lastCookie;

        public TeamsCookie LastCookie { get => _lastCookie; set => _lastCookie = value; }

        public AuditEventLogEventEnumeratorWithCookie(IEventFileRepositoryManager repositoryManager, TeamsCookie teamsCookie = default(TeamsCookie))
        {
            _repositoryManager = repositoryManager;
            LastCookie = teamsCookie;
        }

        private void Init()
        {
            // With a cookie, only the files the repository returns for the range from the cookie's
            // From to DateTime.MaxValue are used; the name list is kept so the fallback below can
            // enumerate it again.
            var fileNames =
                LastCookie == null
                    ? _repositoryManager.GetFiles().Select(_ => _.FileName).ToList() //Take all
                    : _repositoryManager.GetFiles(LastCookie.From, DateTime.MaxValue).Select(_ => _.FileName).ToList();

            _fileStreamEnumerator = FileHelper.SafeEnumerateFiles(fileNames).GetEnumerator();

            // Take all
            if (LastCookie == null)
            {
                _isInitialized = true;
                return;
            }

            // Or take events that from the file with id
            while (_fileStreamEnumerator.MoveNext())
            {
                _xmlReader = new XmlReader<T>(_fileStreamEnumerator.Current);

                var xmlEvent = _xmlReader.ReadEvent();
                while (xmlEvent != null)
                {
                    // Returning here leaves _xmlReader open just past the matching event, so the
                    // next ReadEvent in MoveNext yields the event after it.
                    if (xmlEvent.Id == LastCookie.Id)
                    {
                        _isInitialized = true;
                        return;
                    }

                    xmlEvent = _xmlReader.ReadEvent();
                }

                CloseReader();
            }

            // if id in cookie is not found. Take all
            {
                // Each reader has already been closed by CloseReader, so only the exhausted
                // enumerator is disposed before a fresh one is made over the same names.
                _xmlReader = null;
                _fileStreamEnumerator.Dispose();
                _fileStreamEnumerator = FileHelper.SafeEnumerateFiles(fileNames).GetEnumerator();

                _isInitialized = true;
            }
        }

        /// <summary>
        /// XmlReader&lt;T&gt; leaves the stream it is handed open, so the stream of the reader's
        /// file is closed here too.
        /// </summary>
        void CloseReader()
        {
            if (_xmlReader == null)
                return;

            _xmlReader.Dispose();
            _xmlReader = null;
            _fileStreamEnumerator.Current.Dispose();
        }

        public void Dispose()
        {
            CloseReader();
            _fileStreamEnumerator?.Dispose();

            _xmlReader = null;
            _fileStreamEnumerator = null;

            // Clearing the flag makes a later MoveNext run Init again from LastCookie, which then
            // resumes after the last event returned.
            _isInitialized = false;
        }

        public bool MoveNext()
        {
            if (!_isInitialized)
                Init();

            if (_xmlReader == null)
            {
                if (!_fileStreamEnumerator.MoveNext())
                    return false;

                _xmlReader = new XmlReader<T>(_fileStreamEnumerator.Current);
            }

            Current = _xmlReader.ReadEvent();
            // A null event marks the end of the current file; files that hold no events are
            // skipped in this loop until one yields an event or none remain.
            while (Current == null)
            {
                CloseReader();
                if (!_fileStreamEnumerator.MoveNext())
                    return false;

                _xmlReader = new XmlReader<T>(_fileStreamEnumerator.Current);
                Current = _xmlReader.ReadEvent();
            }

            SetCookie();

            return true;
        }

        public void Reset()
        {
            throw new NotImplementedException();
        }

        void SetCookie()
        {
            if (LastCookie == null)
                LastCookie = new TeamsCookie();

            LastCookie.Id = Current.Id;
            LastCookie.From = Current.TimeWritten;
        }

        public T Current { get; private set; }

        object IEnumerator.Current
        {
            get { return Current; }
        }
    }
}
