/*
 * Builds a change record for one configuration object from flat arguments, creating its session,
 * item and value objects. There are two kinds of change: a plain value change fills Value, and a
 * reference change fills ReferencedValue with lists of added and removed security principals.
 * Whichever value a constructor does not set stays null. Neither constructor sets ObjectName,
 * ObjectGUID, ObjectPath or ObjectSid; the GUID argument goes only into the value object.
 */
using Ellavan.ADA.ActiveDirectory.Services;
using System;
using System.Collections.Generic;

#pragma warning disable ASPARTOF_INLINE2 // Disable __AsParameterGetInlined2 warnings in this file


namespace Ellavan.Common.StateInTimeUpload
{
	public class ConfRepChange : IConfRepChange, IConfRepObjectInfo
	{
		/// <summary>
		/// Plain value change: the new value and the value before it are stored together, and the
		/// property is single-valued or not as the caller says.
		/// </summary>
		public ConfRepChange(DateTime dtSession, string item, int ctChangeType, string sObjectType, string sObjectOriginalPropertyName, string sObjectProperty,
			bool isSingleValued, string sObjectGUID, string sValue, string sBeforeValue)
		{
			Session = new ConfRepSession { SessionDate = dtSession };
			Item = new ConfRepItem(item);
			ObjectChangeType = ctChangeType;
			Value = new ConfRepPropertyValue(Session, Item, new ConfRepObjectType(sObjectType), new ConfRepObjectProperty(sObjectOriginalPropertyName, sObjectProperty,isSingleValued), sObjectGUID, sValue, sBeforeValue);
			ObjectType = sObjectType;
		}

		/// <summary>
		/// Reference change: the property is always built as not single-valued, and Value stays
		/// null.
		/// </summary>
		public ConfRepChange(DateTime dtSession, string item, int ctChangeType, string sObjectType, string sObjectOriginalPropertyName, string sObjectProperty,
			string sObjectGUID, IEnumerable<SecurityPrincipal> addedPrincipals, IEnumerable<SecurityPrincipal> removedPrincipals)
		{
			Session = new ConfRepSession { SessionDate = dtSession };
			Item = new ConfRepItem(item);
			ObjectChangeType = ctChangeType;
			ReferencedValue = new ConfRepReferencedPropertyValue(Session, Item, new ConfRepObjectType(sObjectType),
				 new ConfRepObjectProperty(sObjectOriginalPropertyName, sObjectProperty,false), sObjectGUID);
			ObjectType = sObjectType;
			// A null principal sequence is skipped, so its list stays as the value object created
			// it.
			if (addedPrincipals != null)
				foreach (SecurityPrincipal p in addedPrincipals)
					ReferencedValue.AddedPrincipals.Add(p);
			if (removedPrincipals != null)
				foreach (SecurityPrincipal p in removedPrincipals)
					ReferencedValue.RemovedPrincipals.Add(p);

		}

		#region Properties

		public int ObjectChangeType { get; set; }
		public IConfRepPropertyValue Value { get; set; }
		public IConfRepReferencedPropertyValue ReferencedValue { get; set; }
		public IConfRepSession Session { get; set; }
		public IConfRepItem Item { get; set; }
		public string ObjectType { get; set; }
		/// <summary>
		/// Set only by callers; the constructors leave it null.
		/// </summary>
		public string ObjectName { get; set; }
		public string ObjectGUID { get; set; }
		public string ObjectPath { get; set; }
		public string ObjectSid { get; set; }

		#endregion

	}
}
