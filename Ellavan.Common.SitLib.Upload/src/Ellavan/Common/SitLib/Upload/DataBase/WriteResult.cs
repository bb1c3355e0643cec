/*
 * Carries the integer id produced by a write and, when built with the two-argument constructor, a
 * parent id; with the one-argument constructor ParentId stays null.
 */
namespace Ellavan.Common.SitLib.Upload.DataBase
{
	public class WriteResult
	{
		private readonly int id;
		private readonly int? parentId;


		public WriteResult(int id)
		{
			this.id = id;
		}

		public WriteResult(int id, int parentId)
			: this(id)
		{
			this.parentId = parentId;
		}

		public int Id
		{
			get
			{
				return this.id;
			}
		}

		public int? ParentId
		{
			get
			{
				return this.parentId;
			}
		}
	}
}
