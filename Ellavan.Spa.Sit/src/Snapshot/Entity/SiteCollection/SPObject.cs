/*
 * Immutable snapshot of one object: its id, name, url, type, parent id, anonymous policy,
 * unique-permission flag and native Guid, with an eight-field CSV conversion. Both enums are
 * stored as numbers, so a saved line depends on the enum values and not on their member names. The
 * parent is held as an integer id, not as an object reference.
 */
using System;
using System.Text;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
using Ellavan.Spa.Sit.Snapshot.Entity.Enums;

// ReSharper disable once CheckNamespace

namespace Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection
{
	internal class SPObject
	{
		private readonly int _id;
		private readonly string _name;
		private readonly string _url;
		private readonly ObjectType _type;
		private readonly int _parentId;
		private readonly Permission _anonymousPolicy;
		private readonly bool _hasUniquePermissions;
		private readonly Guid _nativeId;


		public SPObject(int id, string name, string url, ObjectType type, int parentId, Permission anonymousPolicy, bool hasUniquePermissions, Guid nativeId)
		{
			_id = id;
			_name = name;
			_url = url;
			_type = type;
			_parentId = parentId;
			_anonymousPolicy = anonymousPolicy;
			_hasUniquePermissions = hasUniquePermissions;
			_nativeId = nativeId;
		}


		public int Id => _id;

		public string Name => _name;

		public string Url => _url;

		public ObjectType Type => _type;

		public int ParentId => _parentId;

		public Permission AnonymousPolicy => _anonymousPolicy;

		public bool HasUniquePermissions => _hasUniquePermissions;

		public Guid NativeId => _nativeId;


		public override string ToString()
		{
			var sb = new StringBuilder("{");
			sb.Append("Id: ")
				.Append(Id)
				.Append(", ")
				.Append("Name: ")
				.Append(Name)
				.Append(", ")
				.Append("Url: ")
				.Append(Url)
				.Append(", ")
				.Append("ParentId: ")
				.Append(ParentId)
				.Append(", ")
				.Append("AnonymousPolicy: ")
				.Append(AnonymousPolicy)
				.Append(", ")
				.Append("HasUniquePermissions: ")
				.Append(HasUniquePermissions)
				.Append(", ");
			return sb.ToString();
		}

		public static string ConvertToCsv(SPObject value)
		{

			var values = new string[8];

			values[0] = value.Id.ToString();
			values[1] = value.Name;
			values[2] = value.Url;
			// Written as its int value and read back with a cast. Renaming an ObjectType member
			// keeps saved lines readable, but renumbering one changes what they mean.
			values[3] = ((int)value.Type).ToString();
			values[4] = value.ParentId.ToString();
			// Written as an unsigned 64-bit number and parsed with ulong.Parse, so a combined flag
			// value round-trips as a single number.
			values[5] = ((ulong)value.AnonymousPolicy).ToString();
			values[6] = value.HasUniquePermissions.ToString();
			// Guid.ToString gives the hyphenated 32-digit form, which the Guid(string) constructor
			// in ConvertFromCsv accepts.
			values[7] = value.NativeId.ToString();

			return CsvHelper.Join(values);
		}

		public static SPObject ConvertFromCsv(string value)
		{

			var values = CsvHelper.Split(value, 8);

			// Casting a parsed number to ObjectType or Permission does not check that the value is
			// defined. An unknown number yields an undefined enum value instead of an exception.
			return new SPObject(int.Parse(values[0]), values[1], values[2], (ObjectType)int.Parse(values[3]), int.Parse(values[4]), (Permission)ulong.Parse(values[5]), bool.Parse(values[6]), new Guid(values[7]));
		}
	}
}
