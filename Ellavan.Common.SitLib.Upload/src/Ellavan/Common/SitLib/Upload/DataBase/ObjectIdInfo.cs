/*
 * Records where an object's id comes from: either an explicit integer passed in, or a non-explicit
 * IdSourceType with no number attached. Only the int constructor produces IdSourceType.Explicit.
 */
namespace Ellavan.Common.SitLib.Upload.DataBase
{
    using System;

    public class ObjectIdInfo
    {
        private readonly IdSourceType _idSource;
        private readonly int _id;

        /// <summary>
        /// Explicit is rejected here because an explicit source needs a number; callers with one
        /// use the int constructor.
        /// </summary>
        public ObjectIdInfo(IdSourceType idSource)
        {
            if (idSource == IdSourceType.Explicit)
            {
                throw new ArgumentOutOfRangeException(nameof(idSource),
                                                      idSource,
                                                      null);
            }

            this._idSource = idSource;
            // -1 marks that no explicit id was supplied.
            this._id = -1;
        }

        public ObjectIdInfo(int id)
        {
            this._idSource = IdSourceType.Explicit;
            this._id = id;
        }

        public IdSourceType IdSource
        {
            get { return this._idSource; }
        }

        public int Id
        {
            get { return this._id; }
        }
    }
}
