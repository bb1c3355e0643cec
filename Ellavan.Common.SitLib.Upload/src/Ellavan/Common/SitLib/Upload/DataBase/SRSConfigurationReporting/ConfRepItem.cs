/*
 * Holds a single settable name. The parameterless constructor leaves it as an empty string rather
 * than null.
 */
namespace Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting
{
    public class ConfRepItem : IConfRepItem
    {
        private string name = string.Empty;

        public ConfRepItem()
        {
        }

        public ConfRepItem(string name)
        {
            this.Name = name;
        }

        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
            }
        }
    }
}
