using System;
using System.Collections.Generic;

namespace Ellavan.O365.ExchangeAuditDataModel
{
    /// <summary>
    ///  Stores the information about change(object or reference).
    /// </summary>
     [Serializable]
     public class Change : IChange
    {

		/// <summary>
		/// Created with the instance and never reassigned, so Subject is never null and callers
		/// fill its fields in place.
		/// </summary>
		private Subject subject = new Subject();
		/// <summary>
		/// Left null until first read, so a serialized change with no details carries no list.
		/// </summary>
		private List<ChangeDetail> changeDetails;
		private List<ChangeObjectProperty> objectProperties;
		private string name;
		private ActionType action;
		private string objectPath;
		private string objectType;
		private Guid duplicateId;
		private string itemName;



        /// <summary>
        /// Details of changing.
        /// </summary>
        public Subject Subject => this.subject;                

        /// <summary>
        /// List of change details.
        /// </summary>
        public List<ChangeDetail> ChangeDetails
        {
			get
			{
				// Created on first access; a caller that only reads still gets an empty list,
				// never null.
				if (this.changeDetails == null)
				{
					this.changeDetails = new List<ChangeDetail>();
				}
				return this.changeDetails;
			}			
        }

        ///<summary>
        /// List of change object properties.
        /// </summary>
        public List<ChangeObjectProperty> ObjectProperties
        {
			get
			{
				// Same lazy creation as ChangeDetails, so ObjectProperties is never null to
				// callers.
				if (this.objectProperties == null)
				{
					this.objectProperties = new List<ChangeObjectProperty>();
				}
				return this.objectProperties;
			}
        }

        /// <summary>
        /// Human readable name of change.
        /// </summary>
        public string Name
        {
			get { return this.name; }
			set { this.name = value; }
        }

        /// <summary>
        /// Change action.
        /// </summary>
        public ActionType Action
        {
			get { return this.action; }
			set { this.action = value; }
        }

        /// <summary>
        /// Object path, typically an external resource (file, folder, etc.).
        /// </summary>
        public string ObjectPath
        {
			get { return this.objectPath; }
			set { this.objectPath = value; }
        }

        /// <summary>
        /// Object type, typically an external resource (file, folder, etc.).
        /// </summary>
        public string ObjectType
        {
			get { return this.objectType; }
			set { this.objectType = value; }
        }

        /// <summary>
        /// Not described by any shown code; the type default is Guid.Empty.
        /// </summary>
        public Guid DuplicateId
        {
			get { return this.duplicateId; }
			set { this.duplicateId = value; }
        }

        /// <summary>
        /// Not listed on IChange, so it is only reachable through Change itself.
        /// </summary>
        public string ItemName
        {
			get { return this.itemName; }
			set { this.itemName = value; }
        }
    }
}
