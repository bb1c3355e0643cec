/*
 * Holds one object's id, name, url, type, parent id, anonymous policy and unique-permissions flag
 * as read-only values, and converts them to and from a seven-field CSV line whose field order is
 * shared by ConvertToCsv and ConvertFromCsv.
 */
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Enums;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.SiteCollection
{
	internal class SPObject
	{
		private readonly int id;

		private readonly string name;

		private readonly string url;

		private readonly ObjectType type;

		private readonly int parentId;

		private readonly Permission anonymousPolicy;

		private readonly bool hasUniquePermissions;

		public int Id
		{
			get
			{
				return id;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
		}

		public string Url
		{
			get
			{
				return url;
			}
		}

		public ObjectType Type
		{
			get
			{
				return type;
			}
		}

		public int ParentId
		{
			get
			{
				return parentId;
			}
		}

		public Permission AnonymousPolicy
		{
			get
			{
				return anonymousPolicy;
			}
		}

		public bool HasUniquePermissions
		{
			get
			{
				return hasUniquePermissions;
			}
		}

		public SPObject(int id, string name, string url, ObjectType type, int parentId, Permission anonymousPolicy, bool hasUniquePermissions)
		{
			this.id = id;
			this.name = name;
			this.url = url;
			this.type = type;
			this.parentId = parentId;
			this.anonymousPolicy = anonymousPolicy;
			this.hasUniquePermissions = hasUniquePermissions;
		}

		public static string ConvertToCsv(SPObject spo)
		{
			string[] words = new string[7];
			words[0] = spo.Id.ToString();
			words[1] = spo.Name;
			words[2] = spo.Url;
			// ObjectType is written through int and read back through int.Parse, while
			// AnonymousPolicy goes through ulong, so each side of the round trip must use the same
			// conversion.
			words[3] = ((int)spo.Type).ToString();
			words[4] = spo.ParentId.ToString();
			words[5] = ((ulong)spo.AnonymousPolicy).ToString();
			words[6] = spo.HasUniquePermissions.ToString();
			return CsvHelper.Join(words);
		}

		public static SPObject ConvertFromCsv(string csvLine)
		{
			string[] words = CsvHelper.Split(csvLine, 7);
			// Neither enum cast checks its number, so unknown values load without error; a
			// non-numeric field, or a last field other than "True" or "False" text, throws.
			return new SPObject(int.Parse(words[0]), words[1], words[2], (ObjectType)int.Parse(words[3]), int.Parse(words[4]), (Permission)ulong.Parse(words[5]), bool.Parse(words[6]));
		}
	}
}
