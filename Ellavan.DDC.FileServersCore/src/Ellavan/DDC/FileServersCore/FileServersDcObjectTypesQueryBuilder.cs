/*
 * Supplies the base query builder with file-server raw type sets: top-folder types 101 and 111,
 * and folder types 102, 112, 103 and 113.
 */
namespace Ellavan.DDC.FileServersCore
{
	using System.Collections.Generic;
	using Ellavan.DataClassification.Core;

	public class FileServersDcObjectTypesQueryBuilder : DcObjectTypesQueryBuilder
	{
		/// <summary>
		/// A public static field and not a constant, so any code can reassign it.
		/// </summary>
		public static int SourceTypeId = 102;

		public FileServersDcObjectTypesQueryBuilder()
			: base(_topFolderTypes, _folderTypes)
		{
		}

		private readonly static HashSet<int> _topFolderTypes = new HashSet<int>
		{
			101, 111
		};

		private readonly static HashSet<int> _folderTypes = new HashSet<int>
		{
			102, 112, 103, 113
		};

		public override int ConvertRawTypeToDbRawType(int rawType)
		{
			// Any type HasFolderType accepts becomes 1 and every other type 0.
			// ConvertDbRawTypeToRawType returns its input unchanged, so the two conversions do not
			// round-trip.
			if (HasFolderType(rawType))
			{
				return 1;
			}

			return 0;
		}

		public override int ConvertDbRawTypeToRawType(int dbRawType)
		{
			return dbRawType;
		}
	}
}
