/*
 * Gets, sets and deletes one stored object of type T.
 */
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core
{
	public interface IStorageAccessor<T>
	{
		T Get();
		void Set(T obj);
        void Delete();
    }
}
