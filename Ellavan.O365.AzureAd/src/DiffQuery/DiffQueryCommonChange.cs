/*
 * Holds one diff query change: the affected object, action type, deletion flag and timestamp,
 * creation time, and a dictionary of changed property values keyed by property name. Processors
 * read AffectedObject.Id and IsDeletedProperty.PresentInChange to route the change, and they read
 * or rewrite Properties.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery
{
    /// <summary>
    /// The class holds a Diff query change with needed information for processing logic
    /// </summary>
    public class DiffQueryCommonChange
    {
        /// <summary>
        /// Free-form data type string exposed as InternalDataType. Nothing in this class interprets
        /// it.
        /// </summary>
        private string changeDataType;
        private Ellavan.O365.AzureAdAuditDataModel.ActionType actionType;
        private string deletionTimestamp;
        private DateTime creationTime;
        /// <summary>
        /// AffectedObject and IsDeletedProperty start as new instances, so they are non-null unless
        /// a setter assigns null.
        /// </summary>
        private AdObject affectedObject = new AdObject();
        private DiffQueryIsDeletedProperty deletedProp = new DiffQueryIsDeletedProperty();
        private readonly Dictionary<string, string> changedProperties = new Dictionary<string, string>();

        public DiffQueryCommonChange()
        {
        }

        public string InternalDataType
        {
            get
            {
                return this.changeDataType;
            }
            set
            {
                this.changeDataType = value;
            }
        }

        public AdObject AffectedObject
        {
            get
            {
                return this.affectedObject;
            }
            set
            {
                this.affectedObject = value;
            }
        }

        public Ellavan.O365.AzureAdAuditDataModel.ActionType ActionType
        {
            get
            {
                return this.actionType;
            }
            set
            {
                this.actionType = value;
            }
        }

        public DiffQueryIsDeletedProperty IsDeletedProperty
        {
            get
            {
                return this.deletedProp;
            }
            set
            {
                this.deletedProp = value;
            }
        }

        public string DeletionTimestamp
        {
            get
            {
                return this.deletionTimestamp;
            }
            set
            {
                this.deletionTimestamp = value;
            }
        }

        public DateTime CreationTime
        {
            get
            {
                return creationTime;
            }
            set
            {
                creationTime = value;
            }
        }

        /// <summary>
        /// The property has no setter, so the dictionary instance never changes.
        /// MsGraphCommonChangesProcessor clears and refills it in place, so every holder of this
        /// change sees the trimmed set.
        /// </summary>
        public Dictionary<string, string> Properties { get { return changedProperties; } }

        public string GetPropertyValue(string name)
        {
            this.Properties.TryGetValue(PropertiesCorrelation.GetObjectPathPropertyName(this.AffectedObject.Type), out string value); 
            return value; 
        }
    }
}
