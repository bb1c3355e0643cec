/*
 * Holds one audit event as plain mutable data: the action, the object it touched, the server
 * instance, who made the change, from which workstation and when, plus three property collections.
 * ActivityRecordDirector.CreateRecord fills it from one audit table row, and ConvertToNode turns
 * it into a node tree.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Cancellation.ActivityRecords
{
    internal class ActivityRecord
    {
        private ActionType _actionType;

        /// <summary>
        /// OS user from the row with any leading backslashes removed.
        /// </summary>
        private string _changeOwner;

        private string _objectPath;

        private string _instanceName;

        private string _sourceWorkstation;

        private ObjectType _objectType;

        /// <summary>
        /// Written out by ConvertToNode as a UTC file time.
        /// </summary>
        private DateTime _time;

        /// <summary>
        /// Becomes the attributes of the DetailsAtts node; AddReason stores a "Reason" entry here.
        /// </summary>
        private IDictionary<string, string> _propertiesAsDetails;

        /// <summary>
        /// Becomes the attributes of the Properties node.
        /// </summary>
        private IDictionary<string, string> _properties;

        /// <summary>
        /// Each key becomes a detail Id, and its pair becomes PropName and PropValue.
        /// </summary>
        private IDictionary<string, KeyValuePair<string, string>> _details;

        /// <summary>
        /// When true, only Time is filled and every other field stays at its default, so the
        /// collections are null.
        /// </summary>
        private bool _skip;

        public ActionType ActionType
        {
            get => _actionType;
            set => _actionType = value;
        }

        public string ChangeOwner
        {
            get => _changeOwner;
            set => _changeOwner = value;
        }

        public string ObjectPath
        {
            get => _objectPath;
            set => _objectPath = value;
        }

        public string InstanceName
        {
            get => _instanceName;
            set => _instanceName = value;
        }

        public string SourceWorkstation
        {
            get => _sourceWorkstation;
            set => _sourceWorkstation = value;
        }

        public ObjectType ObjectType
        {
            get => _objectType;
            set => _objectType = value;
        }

        public DateTime Time
        {
            get => _time;
            set => _time = value;
        }

        public IDictionary<string, string> PropertiesAsDetails
        {
            get => _propertiesAsDetails;
            set => _propertiesAsDetails = value;
        }

        public IDictionary<string, string> Properties
        {
            get => _properties;
            set => _properties = value;
        }

        public IDictionary<string, KeyValuePair<string, string>> Details
        {
            get => _details;
            set => _details = value;
        }

        public bool Skip
        {
            get => _skip;
            set => _skip = value;
        }
    }
}
