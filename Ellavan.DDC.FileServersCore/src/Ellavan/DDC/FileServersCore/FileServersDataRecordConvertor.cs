/*
 * Builds a DataClassificationObject from a data record with the base conversion, then sets its
 * IndentLevel from the separators in its PageUrl.
 */
namespace Ellavan.DDC.FileServersCore
{
	using System.Data;
	using Ellavan.DataClassification;
	using Ellavan.DataClassification.Core;

	public class FileServersDataRecordConvertor : DataRecordConvertor<DataClassificationObject>
	{
		public FileServersDataRecordConvertor(IDataDiscoveryTableNamesAccessor tableNamesAccessor, IDcObjectTypesQueryBuilder typesQueryBuilder)
			: base(tableNamesAccessor, typesQueryBuilder)
		{
		}

		public override DataClassificationObject ConvertTo(DataDiscoveryConfiguration configuration, IDataRecord reader, int index)
		{
			var dcObject = InternalConvertTo(configuration, reader, index);
			// Must run after conversion, since the indent level is derived from the PageUrl the
			// base code filled in.
			ObjectIndentLevel.Update(dcObject);
			return dcObject;
		}
	}
}
