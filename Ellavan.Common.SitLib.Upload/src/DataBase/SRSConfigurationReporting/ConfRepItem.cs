/*
 * Holds a single settable name. Name starts as an empty string rather than null when the
 * parameterless constructor is used.
 */
using System.Diagnostics.CodeAnalysis;

namespace Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting
{
    public class ConfRepItem : IConfRepItem
    {
        private string _name = string.Empty;

        public ConfRepItem() { }

        public ConfRepItem(string name)
        {
            Name = name;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
