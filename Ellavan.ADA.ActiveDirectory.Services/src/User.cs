/*
 * Extends the principal data with one extra field, a Guid recorded as the primary group.
 */
using System;

namespace Ellavan.ADA.ActiveDirectory.Services
{
    [Serializable]
    public class User : SecurityPrincipal
    {
        Guid primaryGroup;

        public Guid PrimaryGroup
        {
            get { return primaryGroup; }
            set { primaryGroup = value; }
        }
    }
}
