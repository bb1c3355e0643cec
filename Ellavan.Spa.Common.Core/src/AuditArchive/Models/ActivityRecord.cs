/*
 * Activity record with an extra URL, built from a managed object whose Name must parse as a GUID
 * (new Guid throws otherwise) and whose DisplayName becomes the record's object name.
 */
using System;
using Ellavan.AuditCore.Interfaces;
using Ellavan.Common.AuditCore.AuditArchive.Models;

namespace Ellavan.Spa.Common.Core.AuditArchive.Models
{
	public class ActivityRecord : Ellavan.Common.AuditCore.AuditArchive.Models.ActivityRecord
	{
		private string url;

		public string Url
		{
			get
			{
				return url;
			}
			set
			{
				url = value;
			}
		}

		public ActivityRecord(Guid auditSystem, IManagedObject managedObject, int action, DateTime time)
			: base(auditSystem, new Guid(managedObject.Name), action, time)
		{
			ManagedObjectName = managedObject.DisplayName;
		}
	}
}
