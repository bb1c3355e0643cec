/*
 * Maps Exchange Online and Microsoft Graph objects into IConfRepObject records for the
 * state-in-time store. These include security principals, mailboxes, mail folders, recipients,
 * unified groups, role groups and unresolved references. Each Convert overload fills the same core
 * fields: an upper-case GUID, name, type name, path, session and item. It then attaches property
 * values built by CreatePropertyValue, usually a display name and a dir-sync flag. Type names come
 * from a small case-insensitive lookup table with a title-case fallback. Paths come from
 * translating a distinguished name and keeping only the text after its last "CN=".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.ExchangeServer;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.Services;
using Ellavan.Common.StateInTimeUpload;
using Ellavan.O365.ExchangeAuditDataModel.Langauge;
using Ellavan.O365.MailboxPermissions;
using Ellavan.O365.MailboxPermissions.Snapshot;

namespace Ellavan.O365.ExchangeOnline.StateInTime
{
	internal static class ExchangeOnlineObjectConverter
	{
		/// <summary>
		/// Created once in the static constructor and shared by all calls. GetObjectPath uses it to
		/// turn a distinguished name into path form.
		/// </summary>
		private static readonly INameTranslator nameTranslator;
		
		/// <summary>
		/// Keys are compared with OrdinalIgnoreCase. Both the empty string and the tk resource map
		/// to the tl resource; any other value falls through to title-case splitting in
		/// GetObjectTypeName.
		/// </summary>
		private static readonly Dictionary<string, string> objectTypeNames;
		
		/// <summary>
		/// The only separator, so a translated path is cut at each occurrence of "CN=".
		/// </summary>
		private static readonly string[] pathSeparators;
		
		static ExchangeOnlineObjectConverter()
		{
			ExchangeOnlineObjectConverter.nameTranslator = new DnToEllavanPathNameTranslator();
			Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			dictionary.Add(string.Empty, Resources.Resources.tl);
			dictionary.Add(Resources.Resources.tk, Resources.Resources.tl);
			ExchangeOnlineObjectConverter.objectTypeNames = dictionary;
			ExchangeOnlineObjectConverter.pathSeparators = new string[]
			{
				"CN="
			};
		}
		
		/// <summary>
		/// SID falls back to empty when null. Name prefers UserPrincipalName over Name. Path uses
		/// Name when DistinguishedName is empty, otherwise the translated DN.
		/// </summary>
		internal static IConfRepObject Convert(PSSecurityPrincipal securityPrincipal, IConfRepSession session, IConfRepItem item)
		{
			ConfRepObject result = new ConfRepObject
			{
				ObjectSid = (securityPrincipal.Sid ?? string.Empty)
			};
			result.ObjectGUID = securityPrincipal.ExchangeObjectId.ToString().ToUpper();
			result.ObjectName = (string.IsNullOrEmpty(securityPrincipal.UserPrincipalName) ? securityPrincipal.Name : securityPrincipal.UserPrincipalName);
			result.ObjectPath = (string.IsNullOrEmpty(securityPrincipal.DistinguishedName) ? securityPrincipal.Name : ExchangeOnlineObjectConverter.GetObjectPath(securityPrincipal.DistinguishedName));
			result.Session = session;
			result.Item = item;
			// RecipientTypeDetails decides the type unless it is empty or equals the tk resource,
			// ignoring case; then Type is used instead.
			if (!string.IsNullOrEmpty(securityPrincipal.RecipientTypeDetails) && !securityPrincipal.RecipientTypeDetails.EqualsOrdinalIgnoreCase(Resources.Resources.tk))
			{
				result.ObjectType = ExchangeOnlineObjectConverter.GetObjectTypeName(securityPrincipal.RecipientTypeDetails);
			}
			else
			{
				result.ObjectType = ExchangeOnlineObjectConverter.GetObjectTypeName(securityPrincipal.Type);
			}
			// The property values are keyed by the raw Type, not by the translated ObjectType
			// stored above.
			ConfRepObjectType objectType = new ConfRepObjectType(securityPrincipal.Type);
			// Display name falls back to Name when DisplayName is empty. IsDirSynced is stored as
			// its bool text, "True" or "False".
			result.PropertyValues.Add(ExchangeOnlineObjectConverter.CreatePropertyValue(Resources.Resources.he.ToCamelCase(), Resources.Resources.he.SplitCase(), string.IsNullOrEmpty(securityPrincipal.DisplayName) ? securityPrincipal.Name : securityPrincipal.DisplayName, objectType, result));
			result.PropertyValues.Add(ExchangeOnlineObjectConverter.CreatePropertyValue(Resources.Resources.tm.ToCamelCase(), Resources.Resources.tm.SplitCase(), securityPrincipal.IsDirSynced.ToString(), objectType, result));
			return result;
		}
		
		internal static IConfRepObject Convert(Mailbox mailbox, IConfRepSession session, IConfRepItem item)
		{
			// Delegates to whichever overload matches the compile-time type of mailbox.Info.
			return ExchangeOnlineObjectConverter.Convert(mailbox.Info, session, item);
		}
		
		internal static IConfRepObject Convert(PSMailbox mailbox, IConfRepSession session, IConfRepItem item)
		{
			ConfRepObject confRepObject = new ConfRepObject();
			confRepObject.ObjectGUID = mailbox.ExchangeObjectId.ToString().ToUpper();
			// Name prefers the owner UPN over the primary SMTP address. Unlike the principal
			// overload, the path is always taken from the DN, with no fallback.
			confRepObject.ObjectName = (string.IsNullOrEmpty(mailbox.OwnerUPN) ? mailbox.PrimarySmtpAddress : mailbox.OwnerUPN);
			confRepObject.ObjectType = ExchangeOnlineObjectConverter.GetObjectTypeName(mailbox.Type);
			confRepObject.ObjectPath = ExchangeOnlineObjectConverter.GetObjectPath(mailbox.DistinguishedName);
			confRepObject.ObjectSid = (string.IsNullOrEmpty(mailbox.Sid) ? string.Empty : mailbox.Sid);
			confRepObject.Session = session;
			confRepObject.Item = item;
			// Here the property type is the translated type name, whereas the principal overload
			// uses the raw type.
			ConfRepObjectType objectType = new ConfRepObjectType(confRepObject.ObjectType);
			confRepObject.PropertyValues.Add(ExchangeOnlineObjectConverter.CreatePropertyValue(Resources.Resources.he.ToCamelCase(), Resources.Resources.he.SplitCase(), mailbox.DisplayName, objectType, confRepObject));
			confRepObject.PropertyValues.Add(ExchangeOnlineObjectConverter.CreatePropertyValue(Resources.Resources.tm.ToCamelCase(), Resources.Resources.tm.SplitCase(), mailbox.IsDirSynced.ToString(), objectType, confRepObject));
			return confRepObject;
		}
		
		internal static IConfRepObject Convert(MailFolder mailFolder, IConfRepSession session, IConfRepItem item)
		{
			ConfRepObject confRepObject = new ConfRepObject();
			IConfRepObject confRepObject2;
			ConfRepObject confRepObject3;
			ConfRepObjectType confRepObjectType;
			confRepObject2 = confRepObject;
			// Folders are keyed by a GUID made from their own folder id, so the same folder keeps one
			// identifier across sessions; the parent mailbox GUID is stored as a property as well.
			using (var md5 = MD5.Create())
				confRepObject.ObjectGUID = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(mailFolder.Info.ObjectId))).ToString().ToUpper();
			confRepObject.ObjectName = mailFolder.Name;
			confRepObject.ObjectType = Resources.Resources.ur;
			// The folder's own Path is stored as given, without DN translation.
			confRepObject.ObjectPath = mailFolder.Path;
			confRepObject.Session = session;
			confRepObject.Item = item;
			confRepObject3 = confRepObject;
			confRepObjectType = new ConfRepObjectType(confRepObject3.ObjectType);
			confRepObject3.PropertyValues.Add(ExchangeOnlineObjectConverter.CreatePropertyValue(Resources.Resources.he.ToCamelCase(), Resources.Resources.he.SplitCase(), mailFolder.Info.DisplayName, confRepObjectType, confRepObject2));
			IList<IConfRepPropertyValue> propertyValues = confRepObject3.PropertyValues;
			// This property name is used without ToCamelCase, unlike the display-name properties.
			string name = Resources.Resources.hf;
			string displayName = Resources.Resources.hf.SplitCase();
			Guid exchangeObjectId = mailFolder.ParentMailbox.Info.ExchangeObjectId;
			// Format "D" gives the hyphenated 36-character form, which is then upper-cased.
			propertyValues.Add(ExchangeOnlineObjectConverter.CreatePropertyValue(name, displayName, exchangeObjectId.ToString("D").ToUpper(), confRepObjectType, confRepObject2));
			return confRepObject3;
		}
		
		internal static IConfRepObject Convert(PSRecipient securityPrincipal, IConfRepSession session, IConfRepItem item)
		{
			ConfRepObject confRepObject = new ConfRepObject();
			IConfRepObject confRepObject2;
			ConfRepObject confRepObject3;
			ConfRepObjectType objectType;
			confRepObject2 = confRepObject;
			// The record is keyed by ExternalDirectoryObjectId rather than ExchangeObjectId. The
			// primary SMTP address serves as the name.
			confRepObject.ObjectGUID = securityPrincipal.ExternalDirectoryObjectId.ToString().ToUpper();
			confRepObject.ObjectName = securityPrincipal.PrimarySmtpAddress;
			confRepObject.ObjectPath = ExchangeOnlineObjectConverter.GetObjectPath(securityPrincipal.DistinguishedName);
			confRepObject.Session = session;
			confRepObject.Item = item;
			confRepObject.ObjectType = ExchangeOnlineObjectConverter.GetObjectTypeName(securityPrincipal.RecipientTypeDetails);
			confRepObject3 = confRepObject;
			objectType = new ConfRepObjectType(securityPrincipal.RecipientTypeDetails);
			confRepObject3.PropertyValues.Add(ExchangeOnlineObjectConverter.CreatePropertyValue(Resources.Resources.he.ToCamelCase(), Resources.Resources.he.SplitCase(), securityPrincipal.DisplayName, objectType, confRepObject2));
			confRepObject3.PropertyValues.Add(ExchangeOnlineObjectConverter.CreatePropertyValue(Resources.Resources.tm.ToCamelCase(), Resources.Resources.tm.SplitCase(), securityPrincipal.IsDirSynced.ToString(), objectType, confRepObject2));
			return confRepObject3;
		}
		
		/// <summary>
		/// Starts from the mailbox conversion and then adds Graph membership as referenced values.
		/// Both the members and the owners reference the Graph group's ObjectId.
		/// </summary>
		internal static IConfRepObject Convert(UnifiedGroup unifiedGroup, IConfRepSession session, IConfRepItem item)
		{
			IConfRepObject confRepObject = ExchangeOnlineObjectConverter.Convert(unifiedGroup.Mailbox, session, item);
			ConfRepObjectType objectType = new ConfRepObjectType(unifiedGroup.Mailbox.Info.Type);
			// A null Group leaves the mailbox record unchanged. An empty member or owner list adds
			// no referenced value, so no empty reference sets are stored.
			if (unifiedGroup.Group != null)
			{
				if (unifiedGroup.Group.Members.Any<MsGraphDirectoryObject>())
				{
					ConfRepObjectProperty objectProperty = new ConfRepObjectProperty(Resources.Resources.hg, Resources.Resources.hg.SplitCase(), false);
					ConfRepReferencedPropertyValue confRepReferencedPropertyValue = new ConfRepReferencedPropertyValue(session, item, objectType, objectProperty, ((MsGraphObject)unifiedGroup.Group.Group).ObjectId);
					foreach (MsGraphDirectoryObject current in unifiedGroup.Group.Members)
					{
						// Members are recorded only by their Graph id, as plain security
						// principals.
						confRepReferencedPropertyValue.AddedPrincipals.Add(new SecurityPrincipal
						{
							Guid = current.Id
						});
					}
					confRepObject.ReferencedPropertyValues.Add(confRepReferencedPropertyValue);
				}
				if (unifiedGroup.Group.Owners.Any<MsGraphDirectoryObject>())
				{
					ConfRepObjectProperty objectProperty = new ConfRepObjectProperty(Resources.Resources.hh, Resources.Resources.hh.SplitCase(), false);
					ConfRepReferencedPropertyValue confRepReferencedPropertyValue = new ConfRepReferencedPropertyValue(session, item, objectType, objectProperty, ((MsGraphObject)unifiedGroup.Group.Group).ObjectId);
					foreach (MsGraphDirectoryObject current in unifiedGroup.Group.Owners)
					{
						// Owners are recorded as users whose PrimaryGroup is set to the group
						// mailbox's Guid.
						confRepReferencedPropertyValue.AddedPrincipals.Add(new User
						{
							Guid = current.Id,
							PrimaryGroup = unifiedGroup.Mailbox.Guid
						});
					}
					confRepObject.ReferencedPropertyValues.Add(confRepReferencedPropertyValue);
				}
			}
			return confRepObject;
		}
		
		internal static IConfRepObject Convert(PSRoleGroup roleGroup, IConfRepSession session, IConfRepItem item)
		{
			ConfRepObject confRepObject = new ConfRepObject();
			IConfRepObject confRepObject2;
			ConfRepObject confRepObject3;
			ConfRepObjectType objectType;
			confRepObject2 = confRepObject;
			confRepObject.ObjectGUID = roleGroup.ExchangeObjectId.ToString().ToUpper();
			// Every role group gets the tl resource as its name and the hj resource as its type;
			// its real Name is stored only as the display-name property.
			confRepObject.ObjectName = Resources.Resources.tl;
			confRepObject.ObjectType = Resources.Resources.hj;
			confRepObject.ObjectPath = ExchangeOnlineObjectConverter.GetObjectPath(roleGroup.DistinguishedName);
			confRepObject.Session = session;
			confRepObject.Item = item;
			confRepObject3 = confRepObject;
			objectType = new ConfRepObjectType(confRepObject3.ObjectType);
			confRepObject3.PropertyValues.Add(ExchangeOnlineObjectConverter.CreatePropertyValue(Resources.Resources.he.ToCamelCase(), Resources.Resources.he.SplitCase(), roleGroup.Name, objectType, confRepObject2));
			return confRepObject3;
		}
		
		/// <summary>
		/// Name doubles as the path. The type comes from GetObjectTypeName(null), which returns the
		/// tl resource. No SID or property values are set.
		/// </summary>
		internal static IConfRepObject Convert(NotResolvedObject notResolvedObject, IConfRepSession session, IConfRepItem item)
		{
			ConfRepObject confRepObject = new ConfRepObject();
			ConfRepObject confRepObject2 = confRepObject;
			confRepObject.ObjectGUID = notResolvedObject.Id.ToString().ToUpper();
			confRepObject.ObjectName = notResolvedObject.Name;
			confRepObject.ObjectPath = notResolvedObject.Name;
			confRepObject.Session = session;
			confRepObject.Item = item;
			confRepObject.ObjectType = ExchangeOnlineObjectConverter.GetObjectTypeName(null);
			return confRepObject2;
		}
		
		/// <summary>
		/// Builds one value for one property, keyed by the object's GUID, session and item. The
		/// property is created with flag true, while the collection overload passes false.
		/// </summary>
		private static IConfRepPropertyValue CreatePropertyValue(string propertyName, string displayName, string newValue, IConfRepObjectType objectType, IConfRepObject cRObject)
		{
			ConfRepObjectProperty objectProperty = new ConfRepObjectProperty(propertyName, displayName, true);
			return new ConfRepPropertyValue(cRObject.Session, cRObject.Item, objectType, objectProperty, cRObject.ObjectGUID, newValue, string.Empty);
		}
		
		/// <summary>
		/// Produces one value per input string, all sharing a single property object. An empty
		/// sequence yields an empty collection.
		/// </summary>
		private static Collection<IConfRepPropertyValue> CreatePropertyValue(string propertyName, string displayName, IEnumerable<string> newValues, IConfRepObjectType objectType, IConfRepObject cRObject)
		{
			ConfRepObjectProperty objectProperty = new ConfRepObjectProperty(propertyName, displayName, false);
			Collection<IConfRepPropertyValue> collection = new Collection<IConfRepPropertyValue>();
			foreach (string current in newValues)
			{
				collection.Add(new ConfRepPropertyValue(cRObject.Session, cRObject.Item, objectType, objectProperty, cRObject.ObjectGUID, current, string.Empty));
			}
			return collection;
		}
		
		private static string GetObjectTypeName(string value)
		{
			// Null cannot be a dictionary key, so it is handled before the lookup and mapped to
			// the tl resource.
			if (value == null)
			{
				return Resources.Resources.tl;
			}
			string result;
			if (!ExchangeOnlineObjectConverter.objectTypeNames.TryGetValue(value, out result))
			{
				// Any value not in the table, for example a recipient type detail, is reformatted
				// by SplitTitleCase.
				result = StringExtensions.SplitTitleCase(value, false);
			}
			return result;
		}
		
		private static string GetObjectPath(string distinguishedName)
		{
			// Split with StringSplitOptions.None always returns at least one element, so Last
			// never throws. For example, "x CN=y" gives ["x ", "y"] and returns "y", and a string
			// without "CN=" is returned whole.
			string[] array = ExchangeOnlineObjectConverter.nameTranslator.ConvertName(distinguishedName).Split(ExchangeOnlineObjectConverter.pathSeparators, StringSplitOptions.None);
			string result = array.Last<string>();
			return result;
		}
	}
}
