/*
 * Builds an effective-access request for one schema class, looked up by name, and returns null
 * when the schema has no such class. The request opens with an object-level entry for the class
 * GUID. Then come property-set entries for each possible inferior class found in the schema and
 * for the extended rights applied to the class. Property entries for each allowed attribute found
 * in the schema come last. The schema and rights collection passed to the constructor are used for
 * every lookup.
 */
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.EffectiveAccess;
using Ellavan.ADA.Common.Configurations;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Ellavan.ADA.Common.DBReporting
{
	public class AuthzEffectiveAccessRequestSchemaProvider : IAuthzEffectiveAccessRequestProvider
	{
		private readonly ActiveDirectorySchema activeDirectorySchema;

		private readonly ControlAccessRightsCollection controlAccessRights;

		public AuthzEffectiveAccessRequestSchemaProvider(ActiveDirectorySchema schema, ControlAccessRightsCollection extendedRights)
		{
			activeDirectorySchema = schema;
			controlAccessRights = extendedRights;
		}

		public EffectiveAccessRequest CreateRequest(string objectClass)
		{
			SchemaClass schemaClass = activeDirectorySchema.FindClass(objectClass);
			if (schemaClass == null)
			{
				return null;
			}
			EffectiveAccessRequest effectiveAccessRequest = new EffectiveAccessRequest();
			effectiveAccessRequest.Entries.Add(new ObjectType
			{
				ObjectId = schemaClass.SchemaGuid,
				Level = ObjectTypeLevel.Object
			});
			// The inferior entries are added before the extended rights, so entry order is object,
			// inferiors, rights, then attributes.
			if (schemaClass.PossibleInferiors.Any())
			{
				AddPossibleInferiors(schemaClass, effectiveAccessRequest);
			}
			IList<ControlAccessRight> extendedRightsAppliedToObject = controlAccessRights.GetExtendedRightsAppliedToObject(schemaClass.SchemaGuid);
			if (extendedRightsAppliedToObject.Any())
			{
				foreach (ControlAccessRight item in extendedRightsAppliedToObject)
				{
					// A right is skipped only when it is both a validated write and has the
					// ValidatedDnsHostNameGuid value; that GUID under any other type is still
					// added.
					if (!(item.Type == ControlAccessRightType.ValidatedWrite && item.RightsGuid == ControlAccessRightsLdapCollection.ValidatedDnsHostNameGuid))
					{
						effectiveAccessRequest.Entries.Add(new ObjectType
						{
							ObjectId = item.RightsGuid,
							Level = ObjectTypeLevel.Property_Set
						});
					}
				}
			}
			else
			{
				// This placeholder is added only when no rights apply at all. If every applied
				// right is skipped by the filter above, the request gets neither rights nor this
				// entry.
				effectiveAccessRequest.Entries.Add(new ObjectType
				{
					ObjectId = Guid.Empty,
					Level = ObjectTypeLevel.Property_Set
				});
			}
			AddAllowedAttributes(schemaClass, effectiveAccessRequest);
			return effectiveAccessRequest;
		}

		private void AddPossibleInferiors(SchemaClass schemaClass, EffectiveAccessRequest request)
		{
			foreach (string possibleInferior in schemaClass.PossibleInferiors)
			{
				SchemaClass inferiorClass = activeDirectorySchema.FindClass(possibleInferior);
				// Inferior or attribute names the schema cannot resolve are silently left out of
				// the request.
				if (inferiorClass != null)
				{
					request.Entries.Add(new ObjectType
					{
						ObjectId = inferiorClass.SchemaGuid,
						Level = ObjectTypeLevel.Property_Set
					});
				}
			}
		}

		private void AddAllowedAttributes(SchemaClass schemaClass, EffectiveAccessRequest request)
		{
			foreach (string allowedAttribute in schemaClass.AllowedAttributes)
			{
				SchemaProperty schemaProperty = activeDirectorySchema.FindProperty(allowedAttribute);
				if (schemaProperty != null)
				{
					request.Entries.Add(new ObjectType
					{
						ObjectId = schemaProperty.SchemaGuid,
						Level = ObjectTypeLevel.Property
					});
				}
			}
		}
	}
}
