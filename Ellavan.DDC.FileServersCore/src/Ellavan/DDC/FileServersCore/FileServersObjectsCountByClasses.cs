/*
 * Tallies classified files per source page at three levels: server, share and top folder. It
 * splits each file's path and passes each level's path and indent level to the base Update.
 */
namespace Ellavan.DDC.FileServersCore
{
	using Ellavan.DataClassification;
	using Ellavan.DataClassification.Core;

	public class FileServersObjectsCountByClasses : ObjectsCountByClasses
	{
		public override void Update(DataClassificationObject dcObject)
		{
			// Folders and other non-file objects are not counted.
			if (dcObject.Type != DataObjectType.File)
			{
				return;
			}

			UpdateByClassesCount(dcObject);
		}

		private void UpdateByClassesCount(DataClassificationObject dcObject)
		{
			// Each SourcePageId gets its own group, created the first time one of its files is
			// seen.
			if (!DataClassificationGroups.ContainsKey(dcObject.SourcePageId))
			{
				DataClassificationGroups.Add(dcObject.SourcePageId, new GroupObjectsCountByClasses());
			}
			var group = DataClassificationGroups[dcObject.SourcePageId];
			var splittedPath = new FileServersObjectPathSplitter();
			splittedPath.SplitFile(dcObject.PageUrl);

			// The indent level for each level is computed from that level's own path, not from the
			// file's path.
			Update(dcObject, splittedPath.Server, ObjectIndentLevel.Update(splittedPath.Server), @group.Servers);
			Update(dcObject, splittedPath.Share, ObjectIndentLevel.Update(splittedPath.Share), @group.Shares);
			Update(dcObject, splittedPath.TopFolder, ObjectIndentLevel.Update(splittedPath.TopFolder), @group.TopFolders);
		}
	}
}
