/*
 * Immutable result of a write: an id, plus a parent id that stays null unless the two-argument
 * constructor is used.
 */
namespace Ellavan.Common.SitLib.Upload.DataBase
{
    public class WriteResult
    {
        private readonly int mId;
        private readonly int? mParentId;

        public WriteResult(int id)
        {
            mId = id;
        }

        public WriteResult(int id, int parentId) : this(id)
        {
            mParentId = parentId;
        }

        public int Id
        {
            get { return mId; }
        }

        public int? ParentId
        {
            get { return mParentId; }
        }
    }
}
