/*
 * Holds a property value id with the property's original name and a friendly name, as three public
 * mutable fields set by the constructor.
 */
#pragma warning disable ASPARTOF_INLINE2 // Disable __AsParameterGetInlined2 warnings in this file


namespace Ellavan.Common.StateInTimeUpload
{
	public class ConfObjectPopertyRow
	{
		public int propertyValueId;
		public string originalPropertyName;
		public string friendlyPropertyName;

		public ConfObjectPopertyRow(int id, string original, string friendly)
		{
			propertyValueId = id;
			originalPropertyName = original;
			friendlyPropertyName = friendly ;
		}
	}
}
