/*
 * Holds one reported property value for a directory object: the property name, its string value
 * and whether it is single-valued, plus optional descriptive fields for the object's name, class,
 * path and SID. All state is held in plain read/write properties with no validation.
 */
namespace Ellavan.ADA.Common.DBReporting
{
	public class PropertyValue : IPropertyValue
	{
		private string _name;
		private string _value;
		/// <summary>
		/// Defaults to true, so objects built through the GUID-only constructor count as
		/// single-valued.
		/// </summary>
		private bool singleVal = true;
		private string _objectDisplayName;
		private string _objectGuid;
		private string _className;
		private string _adsPath;
		private string _objSid;

		public PropertyValue(string objectGuid, string name, string value, bool singleValued = true)
		{
			this.ObjectGuid = objectGuid;
			this.Name = name;
			this.Value = value;
			this.SingleValued = singleValued;

			return;
		}

		/// <summary>
		/// Leaves name, value and the descriptive fields null for the caller to fill through the
		/// setters.
		/// </summary>
		public PropertyValue(string objectGuid)
		{
			this.ObjectGuid = objectGuid;

			return;
		}

		public string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				this._name = value;
			}
		}

		public string Value
		{
			get
			{
				return this._value;
			}
			set
			{
				this._value = value;
			}
		}

		public bool SingleValued
		{
			get
			{
				return this.singleVal;
			}
			set
			{
				this.singleVal = value;
			}
		}

		public string ObjectName
		{
			get
			{
				return this._objectDisplayName;
			}
			set
			{
				this._objectDisplayName = value;
			}
		}

		public string ObjectGuid
		{
			get
			{
				return this._objectGuid;
			}
			set
			{
				this._objectGuid = value;
			}
		}

		/// <summary>
		/// Backed by _className, so ObjectType holds the object's class name.
		/// </summary>
		public string ObjectType
		{
			get
			{
				return this._className;
			}
			set
			{
				this._className = value;
			}
		}

		public string ObjectPath
		{
			get
			{
				return this._adsPath;
			}
			set
			{
				this._adsPath = value;
			}
		}

		public string ObjectSid
		{
			get
			{
				return this._objSid;
			}
			set
			{
				this._objSid = value;
			}
		}
	}
}
