/*
 * Reports whether a property-level access entry belongs to a property set. It finds the property
 * in the schema and searches the extended rights registered under its attribute security GUID for
 * one of type PropertySet.
 */
using System;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.EffectiveAccess;
using Ellavan.ADA.Common.Configurations;

namespace Ellavan.ADA.Common.DBReporting
{
	public class PropertySetInfoProvider
	{
		private ActiveDirectorySchema _schema;
		private ControlAccessRightsCollection _configuration;

		public PropertySetInfoProvider(ActiveDirectorySchema schema, ControlAccessRightsCollection configuration)
		{
			this._schema = schema;
			this._configuration = configuration;
			return;
		}

		public bool IsPartOfPropertySet(Ellavan.Common.EffectiveAccess.ObjectTypeEffectiveAccess access, out System.Guid propertySetId)
		{
			// The out value stays Guid.Empty whenever false is returned.
			propertySetId = new Guid();
			if (access.ObjectType.Level == Ellavan.Common.EffectiveAccess.ObjectTypeLevel.Property)
			{
				var property = _schema.FindProperty(access.ObjectType.ObjectId);
				if (property != null)
				{
					foreach (var controlAccessRight in _configuration.GetExtendedRightsByGuid(property.AttributeSecurityGuid))
					{
						// The first PropertySet match wins, and rights of other types are skipped.
						if (controlAccessRight.Type == ControlAccessRightType.PropertySet)
						{
							propertySetId = controlAccessRight.RightsGuid;
							return true;
						}
					}
				}
			}

			return false;
		}
	}
}
