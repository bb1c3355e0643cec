/*
 * Says where an object's id comes from. The int constructor fixes the source to Explicit and keeps
 * the given id, while the other constructor accepts any source except Explicit and sets Id to -1.
 */
using Ellavan.Common.SitLib.Ellavan_Audit_4_VMA_NetEnterprise;
using System;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
    /// <summary>
    /// Класс для определения id объекта в таблице
    /// </summary>
    public class ObjectIdInfo
    {
        private readonly IdSourceType _idSource;
        private readonly int _id;

        public ObjectIdInfo(IdSourceType idSource)
        {
            // Rejecting Explicit here means an explicit source never exists without an id.
            if (idSource == IdSourceType.Explicit)
                throw new ArgumentOutOfRangeException(Resources.ExplicitIdSourceRequiresATypedInstanceOfTheObjectIdInfoClass, idSource, (string)null);
            _idSource = idSource;
            _id = -1;
        }

        public ObjectIdInfo(int id)
        {
            _idSource = IdSourceType.Explicit;
            _id = id;
        }


        public IdSourceType IdSource { get { return _idSource; } }
        public int Id { get { return _id; } }
    }
}
