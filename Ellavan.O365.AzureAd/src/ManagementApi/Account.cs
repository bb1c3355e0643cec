/*
 * Describes the account that performed an audited operation through its display name, principal
 * name, object id, SPN and PUID. It also derives a single identity string from these values.
 */
using System;

namespace Ellavan.O365.AzureAd.ManagementApi
{
    public class Account
    {
        private string m_Name;
        private string m_PrincipalName;
        private Guid m_Guid;
        private string m_Spn;
        private string m_Puid;
        /// <summary>
        /// Caller display name.
        /// </summary>
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }
        /// <summary>
        /// Caller principal name.
        /// </summary>
        public string PrincipalName
        {
            get { return m_PrincipalName; }
            set { m_PrincipalName = value; }
        }
        /// <summary>
        /// Caller object id.
        /// </summary>
        public Guid Guid
        {
            get { return m_Guid; }
            set { m_Guid = value; }
        }
        /// <summary>
        /// Caller spn.
        /// </summary>
        public string Spn
        {
            get { return m_Spn; }
            set { m_Spn = value; }
        }
        /// <summary>
        /// Puid is stored only and plays no part in AccountIdentity.
        /// </summary>
        public string Puid
        {
            get { return m_Puid; }
            set { m_Puid = value; }
        }

        /// <summary>
        /// Identify account in which operation was performed.
        /// </summary>
        public string AccountIdentity
        {
            // Returns the first usable value in a fixed order: principal name, then display name,
            // then SPN, then the object id as text. For example, if PrincipalName is empty and
            // both Name and Spn are set, Name is returned. If all are empty and Guid is
            // Guid.Empty, the result is an empty string, never null.
            get
            {
                if (!String.IsNullOrEmpty(PrincipalName))
                    return PrincipalName;

                if (!String.IsNullOrEmpty(Name))
                    return Name;

                if (!String.IsNullOrEmpty(Spn))
                    return Spn;

                if (Guid != Guid.Empty)
                    return Guid.ToString();

                return String.Empty;
            }
        }
    }
}
