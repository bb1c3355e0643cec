/*
 * Holds one principal's name, numeric id, Sid, principal type and job title as a mutable record;
 * each property just reads or writes its own backing field, with no validation and no link between
 * them.
 */
using Ellavan.SQLA.Sit.ObjectModel;

namespace Ellavan.SQLA.Sit.ObjectModel
{
    public class WsPrincipal
    {
        /// <summary>
        /// A new instance leaves the string properties null until they are set.
        /// </summary>
        private string m_name;
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }
        private int m_id;
        /// <summary>
        /// Id is not checked for uniqueness or tied to Sid in this class.
        /// </summary>
        public int Id
        {
            get
            {
                return m_id;
            }
            set
            {
                m_id = value;
            }
        }
        private string m_sid;
        public string Sid
        {
            get
            {
                return m_sid;
            }
            set
            {
                m_sid = value;
            }
        }
        private WsPrincipalType m_principalType;
        public WsPrincipalType PrincipalType
        {
            get
            {
                return m_principalType;
            }
            set
            {
                m_principalType = value;
            }
        }
        private string m_jobTitle;
        public string JobTitle
        {
            get
            {
                return m_jobTitle;
            }
            set
            {
                m_jobTitle = value;
            }
        }
    }
}
