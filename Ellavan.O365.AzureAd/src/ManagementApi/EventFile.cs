/*
 * Holds what EventFileParser reads from an event file name: the name itself, a GUID and two times.
 * The class has plain get/set properties and runs no checks of its own.
 */
using System;

namespace Ellavan.O365.AzureAd.ManagementApi
{
    public class EventFile
    {
        private string _fileName;
        private Guid _guid;
        private DateTime _lastEventTimeWritten;
        private DateTime _creationTime;

        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
            }
        }

        /// <summary>
        /// Filled from the third underscore-separated part of the file name.
        /// </summary>
        public Guid LastEventGuid
        {
            get
            {
                return _guid;
            }
            set
            {
                _guid = value;
            }
        }

        public DateTime LastEventTimeWritten
        {
            get
            {
                return _lastEventTimeWritten;
            }
            set
            {
                _lastEventTimeWritten = value;
            }
        }

        public DateTime CreationTime
        {
            get
            {
                return _creationTime;
            }
            set
            {
                _creationTime = value;
            }
        }
    }
}
