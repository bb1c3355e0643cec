/*
 * Service model taxonomy with a name and bit id, implicitly convertible from the common library's
 * taxonomy; a null source converts to null.
 */
using System.Runtime.Serialization;

namespace Ellavan.SQLA.DcLib.Services.Model
{
	[DataContract]
	public class Taxonomy
	{
		public Taxonomy(string name, int bitId)
		{
			Name = name;
			BitId = bitId;
		}

		public static implicit operator Taxonomy(global::Ellavan.Common.DcLib.Taxonomy t)
		{
			return (t != null) ? new Taxonomy(t.Name, t.BitId) : null;
		}

		public string Name { get; }
		public int BitId { get; }
	}
}
