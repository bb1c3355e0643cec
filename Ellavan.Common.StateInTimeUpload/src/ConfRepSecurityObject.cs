/*
 * Wraps an existing repository object and adds security data to it. Identity, session, item and
 * property lists are read from and written through to the wrapped object, while the security value
 * and descriptor string are stored here. Both are set by the constructor and exposed read-only
 * afterwards. Meta-information lives in a separate list owned by this wrapper, so it is not shared
 * with the wrapped object.
 */
using System.Collections.Generic;

namespace Ellavan.Common.StateInTimeUpload
{
	public class ConfRepSecurityObject : IConfRepSecurityObject, IConfRepObject, IConfRepObjectInfo
    {
		/// <summary>
		/// Every delegated member dereferences this, so a null object passed to the constructor
		/// makes them throw NullReferenceException.
		/// </summary>
		private IConfRepObject _schemaObject;

		private string _schemaSecurityDescriptor;

        private IConfRepSecurityValue _schemaSecurity;

        /// <summary>
        /// Starts empty for each instance and can be filled only through the list returned by
        /// MetaInformation.
        /// </summary>
        private readonly IList<IConfRepPropertyValue> _instMetaInformation = new List<IConfRepPropertyValue>();
        
        public ConfRepSecurityObject(IConfRepObject obj, IConfRepSecurityValue security, string securityDescriptor)
        {
            this._schemaObject = obj;
            this.SetSecurity(security);
            this.SetSecurityDescriptor(securityDescriptor);
        }
		public long ObjectId
		{
			get
			{
				return this._schemaObject.ObjectId;
			}
			set
			{
				// Setters write through, so a change made here is visible to anyone else holding
				// the wrapped object.
				this._schemaObject.ObjectId = value;
			}
		}

		public IConfRepSession Session
		{
			get
			{
				return this._schemaObject.Session;
			}
			set
			{
				this._schemaObject.Session = value;
			}
		}

		public IConfRepItem Item
		{
			get
			{
				return this._schemaObject.Item;
			}
			set
			{
				this._schemaObject.Item = value;
			}
		}

		public string ObjectType
		{
			get
			{
				return this._schemaObject.ObjectType;
			}
			set
			{
				this._schemaObject.ObjectType = value;
			}
		}

		public string ObjectName
		{
			get
			{
				return this._schemaObject.ObjectName;
			}
			set
			{
				this._schemaObject.ObjectName = value;
			}
		}

		public string ObjectGUID
		{
			get
			{
				return this._schemaObject.ObjectGUID;
			}
			set
			{
				this._schemaObject.ObjectGUID = value;
			}
		}

		public string ObjectPath
		{
			get
			{
				return this._schemaObject.ObjectPath;
			}
			set
			{
				this._schemaObject.ObjectPath = value;
			}
		}

        public string ObjectSid
        {
            get
            {
                return this._schemaObject.ObjectSid;
            }
            set
            {
                this._schemaObject.ObjectSid = value;
            }
        }

        public string SecurityDescriptor
        {
            get
            {
                return this._schemaSecurityDescriptor;
            }
        }

        private void SetSecurityDescriptor(string securityDescriptor)
        {
            this._schemaSecurityDescriptor = securityDescriptor;
        }

        /// <summary>
        /// Returns whatever list the wrapped object exposes; this class keeps no property list of
        /// its own.
        /// </summary>
        public IList<IConfRepPropertyValue> PropertyValues
		{
			get
			{
				return this._schemaObject.PropertyValues;
			}
		}

        public IConfRepSecurityValue Security
        {
            get
            {
                return this._schemaSecurity;
            }
        }

        private void SetSecurity(IConfRepSecurityValue value)
        {
            this._schemaSecurity = value;
        }
        public IList<IConfRepReferencedPropertyValue> ReferencedPropertyValues
        {
            get
            {
                return this._schemaObject.ReferencedPropertyValues;
            }
        }

        /// <summary>
        /// Unlike PropertyValues, this list belongs to the wrapper and is independent of the
        /// wrapped object.
        /// </summary>
        public IList<IConfRepPropertyValue> MetaInformation
        {
            get
            {
                return this._instMetaInformation;
            }
        }

    }
}
