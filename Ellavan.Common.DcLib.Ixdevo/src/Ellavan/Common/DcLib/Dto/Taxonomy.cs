/*
 * Describes a taxonomy entry as an id, a name and an int bit id, all fixed at construction. It
 * also converts implicitly into the DcLib Taxonomy type.
 */
namespace Ellavan.Common.DcLib.Dto
{
    public class Taxonomy
    {
        private readonly long id;
        private readonly string name;
        private readonly int bitId;

        public Taxonomy(long id, string name, int bitId)
        {
            this.id = id;
            this.name = name;
            this.bitId = bitId;
        }

        public long Id
        {
            get
            {
                Taxonomy h = this;
                return h.id;
            }
        }

        public string Name
        {
            get
            {
                Taxonomy h = this;
                return h.name;
            }
        }

        public int BitId
        {
            get
            {
                Taxonomy h = this;
                return h.bitId;
            }
        }

        /// <summary>
        /// Only Name and BitId carry over and Id is dropped. A null argument throws
        /// NullReferenceException when t.Name is read.
        /// </summary>
        public static implicit operator DcLib.Taxonomy(Ellavan.Common.DcLib.Dto.Taxonomy t)
        {
            return new DcLib.Taxonomy(t.Name, t.BitId);
        }
    }
}
