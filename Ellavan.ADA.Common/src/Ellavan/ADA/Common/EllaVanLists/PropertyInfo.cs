/*
 * Holds one schema property's name, Active Directory syntax and single-valued flag, as
 * PropSchemaContainer fills them from a "Syntax;SingleValued" entry.
 */
using System.DirectoryServices.ActiveDirectory;

namespace Ellavan.ADA.Common.EllavanLists
{
    public class PropertyInfo
    {
        private string _name;
        private ActiveDirectorySyntax _syntax;
        /// <summary>
        /// False unless set, which marks the property as multi-valued.
        /// </summary>
        private bool _singleValued;
        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }
        public ActiveDirectorySyntax Syntax
        {
            get { return this._syntax; }
            set { this._syntax = value; }
        }
        public bool IsSingleValued
        {
            get { return this._singleValued; }
            set { this._singleValued = value; }
        }
    }
}
