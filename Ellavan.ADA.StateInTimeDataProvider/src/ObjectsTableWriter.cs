/*
 * Decides which directory objects to skip and writes access entries as rows of the Objects table.
 * The constructor that takes a loader sets up the omit lists and a converter that turns an entry's
 * trustee into two values. The parameterless constructor sets up none of this, so on such an
 * instance only GetTableColumns works.
 */
using Ellavan.ADA.ActiveDirectory.Services.DataAccess;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions;
using Ellavan.AuditCore;
using System;
using System.Linq;
using System.Text;

internal sealed class ObjectsTableWriter : 
	ITableColumnsProvider
{
	private static readonly TableColumnsContainer csvMandatoryColumnsInfo =
		new TableColumnsContainer(
			new[] { 
				new ColumnDataType(Constants.ID, DataType.Int32), 
				new ColumnDataType(Constants.OBJECT_GUID, DataType.String),
				new ColumnDataType(Constants.PATH, DataType.String),
				new ColumnDataType(Constants.DB_TYPE_ID, DataType.Int32) });

	protected readonly AdObjToCsvConverter converter;
	private readonly IOmitContainer objectPathOmitContainer;
	private readonly IOmitContainer adTypeOmitContainer;

	/// <summary>
	/// For SchemaTables, which only reads the columns: nothing to omit or convert is set up.
	/// </summary>
	public ObjectsTableWriter()
	{
	}

	public ObjectsTableWriter(ListContainersLoader containersLoader)
	{
		// The converter asks for exactly two attributes, a whitespace entry and ADSPath, and
		// leaves out the object GUID. Its output therefore gives the path at index 0 and the group
		// ids at index 1.
		this.converter = new AdObjToCsvConverter
		{
			Options =
			{
				IncludeObjectGuid = false,
				Attributes = new [] { Utils.WhiteSpace, AttributeNames.ADSPath },
			}
		};

		// ADSPath values pass through TypeManager.GetObjectType before they are written.
		this.converter.Options.AttributeConvertCallback.Add(AttributeNames.ADSPath, TypeManager.GetObjectType);

		this.objectPathOmitContainer = containersLoader.OmitPathContainer();
		this.adTypeOmitContainer = containersLoader.OmitSitPermissionsObjectContainer();
	}
	public bool ShouldOmit(ADObject adObj)
	{
		// An object is skipped when either its path or its type is listed; both lookups run on
		// every call.
		bool omitPath = this.objectPathOmitContainer.Contains(adObj.m_strObjectPath);
		bool omitAdType = this.adTypeOmitContainer.Contains(adObj.m_strObjectType);

		return omitPath || omitAdType;
	}

	public void WriteRow(AccessEntry entry, ObjectTypeRegistry writeTables)
	{
		// An empty conversion result leaves both the path and the group ids as empty strings.
		string[] connvertedAdValues = this.converter.Convert(entry.Trustee());

		string principalId = entry.PrincipalId().ToString();
		string objectPath = connvertedAdValues.Length > 0 ? connvertedAdValues[0] : string.Empty;
		string objectGroupIds = connvertedAdValues.Length > 0 ? connvertedAdValues[1] : string.Empty;
		string accessMask = entry.AccessMask().ToString();

		writeTables.GetOrCreate(EffectivePermissionsSchema.Objects.ToString()).AddRow(
			new DataRowContainer( new[] { principalId, objectPath, objectGroupIds, accessMask }));
	}
	public TableColumnsContainer GetTableColumns()
	{
		return csvMandatoryColumnsInfo;
	}
}
