/*
 * Holds the three identifying values shared by licensed units: a display name, a string id and a
 * Guid. The unit collection files each unit under both ids when it is added. Changing StringId or
 * Id afterwards therefore leaves the unit filed under its old keys.
 */
using System;

namespace Ellavan.O365.AzureAd.Licensing
{
    public class AzureLicensedUnit
    {
        private string name;

        private string stringId;

        private Guid id;

        public string Name
        {
            get
            {
                string result = name;
                return result;
            }
            set
            {
                name = value;
            }
        }

        public string StringId
        {
            get
            {
                string result = stringId;
                return result;
            }
            set
            {
                stringId = value;
            }
        }

        public Guid Id
        {
            get
            {
                Guid result = id;
                return result;
            }
            set
            {
                id = value;
            }
        }
    }
}
