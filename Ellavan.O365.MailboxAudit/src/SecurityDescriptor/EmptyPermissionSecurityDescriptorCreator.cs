/*
 * Both Create overloads ignore their argument and return one descriptor. That descriptor is parsed
 * once, at type initialization, from an empty SDDL string.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using Ellavan.O365.MailboxPermissions.Models;

namespace Ellavan.O365.MailboxAudit.SecurityDescriptor
{
	internal class EmptyPermissionSecurityDescriptorCreator : IMailboxPermissionSecurityDescriptorCreator, IIdentitySecurityDescriptorCreator
	{
		/// <summary>
		/// The instance is static and shared, so any change made through a returned reference
		/// affects every caller.
		/// </summary>
		private static readonly RawSecurityDescriptor emptyPermissionSecurityDescriptor = new RawSecurityDescriptor(String.Empty);

		public GenericSecurityDescriptor Create(IEnumerable<MailboxPermission> permissions)
		{
			return emptyPermissionSecurityDescriptor;
		}

		public GenericSecurityDescriptor Create(string identity)
		{
			return emptyPermissionSecurityDescriptor;
		}
	}
}
