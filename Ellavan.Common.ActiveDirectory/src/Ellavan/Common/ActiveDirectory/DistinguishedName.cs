using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Common.ActiveDirectory
{
    public class DistinguishedName
    {
        // Separator between a deleted object's former name and its GUID in the escaped leaf
        // (CN=name\0ADEL:guid), as Tombstone reads it.
        public const string TombstoneElement = "\\0ADEL:";

        private ActiveDs.IADsPathname _pathName;
        private DistinguishedName _parent;
        private string _fullPath;

        /// <summary>
        /// The default constructor is to initializes new instance of DistinguishedName class from a DN string.
        /// </summary>
        public DistinguishedName(string distinguishedName)
        {
            // The path is parsed once and the original string is kept as FullName, so equality
            // compares the text as given, not a normalized form.
            _pathName = CreateSet(distinguishedName);
            SetFullPath(distinguishedName);
        }

        public int ElementsCount
        {
            get { return _pathName.GetNumElements(); }
        }

        private string GetElement(int i)
        {
            return _pathName.GetElement(i);
        }

        private string GetEscapedElement(int i)
        {
            // The element is escaped through the same pathname object, so results follow the ADSI
            // escaping rules.
            return _pathName.GetEscapedElement(0, GetElement(i));
        }

        public string Name
        {
            get { return _pathName.Retrieve(11); }
        }

        public string NameAttribute
        {
            get { return Name.Split(new[] {'='}).First(); }
        }

        public string Value
        {
            get
            {
                // The display type and escaped mode are switched only for this read and then set
                // back, because the shared _pathName is also used by Name and Parent.
                _pathName.SetDisplayType(2);
                _pathName.EscapedMode = 4;
                string value = _pathName.Retrieve(11);
                _pathName.SetDisplayType(1);
                _pathName.EscapedMode = 1;
                return value;
            }
        }

        /// <summary>
        /// Indicates the full path to the current DirectoryEntry object.
        /// </summary>
        public string FullName
        {
            get { return _fullPath; }
        }

        private void SetFullPath(string value)
        {
            _fullPath = value;
        }

        public DistinguishedName Parent
        {
            get
            {
                // A single-element name has no parent, which ends upward walks such as those in
                // DistinguishedNameParser.
                if (ElementsCount == 1)
                    return null;
                
                // The parent is built once and cached; repeated walks up the tree reuse the same
                // chain.
                return _parent ?? (_parent = new DistinguishedName(_pathName.Retrieve(8)));
            }
        }
        
        #region Equals and GetHashCode implementation

        public override bool Equals(object obj)
        {
            DistinguishedName other = obj as DistinguishedName;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }

        public bool Equals(DistinguishedName other)
        {
            // Comparison ignores case, matching how directory names compare. Passing null throws
            // instead of returning false.
            return FullName.Equals(other.FullName, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            // The hash lowercases the name so that names equal under OrdinalIgnoreCase get the
            // same hash.
            return FullName.ToLower().GetHashCode();
        }
        #endregion

        #region Static distinguished name functions
        /// <summary>
        /// Returns escaped version of specified distinguished name.
        /// </summary>
        /// <param name="distinguishedName">The distinguished name to escape.</param>
        /// <returns>Escaped distinguished name.</returns>
        public static string Escape(string distinguishedName)
        {
            ArgumentValidation.ValidateNotNullOrEmpty(distinguishedName, "distinguishedName");

            var dn = new DistinguishedName(distinguishedName);

            List<string> escapedElements = new List<string>();
            
            for (int i = 0; i < dn.ElementsCount; i++)
            {
                escapedElements.Add(dn.GetEscapedElement(i));
            }

            // Escaped elements are joined with ",", so the result is in comma-separated
            // distinguished name form.
            return String.Join(@",", escapedElements.ToArray());
        }

        /// <summary>
        /// Returns unescaped version of specified distinguished name.
        /// </summary>
        /// <param name="distinguishedName">The distinguished name to unescape.</param>
        /// <returns>Unescaped distinguished name.</returns>
        public static string Unescape(string distinguishedName)
        {
            ArgumentValidation.ValidateNotNullOrEmpty(distinguishedName, "distinguishedName");
            
            ActiveDs.IADsPathname pathNameObject = new DistinguishedName(distinguishedName)._pathName;
            pathNameObject.EscapedMode = 4;
            return pathNameObject.Retrieve(7);
        }

        /// <summary>
        /// Returns fully qualified domain name from specified object DN.
        /// </summary>
        /// <param name="distinguishedName">Object distinguished name.</param>
        /// <returns>FQDN.</returns>
        public static string GetDomainFqdnName(string distinguishedName)
        {
            ArgumentValidation.ValidateNotNullOrEmpty(distinguishedName, "distinguishedName");

            ActiveDs.IADsPathname path = CreateSet(distinguishedName);

            var domainElements = new Stack<string>();

            // The walk goes from the last element toward the leaf and stops at the first non-DC
            // element, so only the trailing domain part is used. The stack puts the elements back
            // in order. For example, CN=a,DC=corp,DC=example gives corp.example.
            for (int i = path.GetNumElements() - 1; i >= 0; i--)
            {
                var element = path.GetElement(i); 
                if(!element.StartsWith("DC=", StringComparison.OrdinalIgnoreCase)) break;
                domainElements.Push(element.Substring(3));
            }

            return String.Join(".", domainElements.ToArray());
        }

        /// <summary>
        /// Returns the result of combination of parentDistinguishedName and childDistinguishedName.
        /// </summary>
        /// <param name="parentDistinguishedName">The first path to be combined, this is the parent path.</param>
        /// <param name="childDistinguishedName">The second path to be combined, this is the child path.</param>
        /// <returns>Path combination.</returns>
        public static string Combine(string parentDistinguishedName, string childDistinguishedName)
        {
            var path = CreateSet(parentDistinguishedName);
            // The child is added as a leaf under the parent. The result has the child first and
            // then the parent elements.
            path.AddLeafElement(childDistinguishedName);
            return path.Retrieve(7);
        }

        private static ActiveDs.IADsPathname CreateSet(string value)
        {
            ActiveDs.PathnameClass path = new ActiveDs.PathnameClass();
            // Every instance is parsed with the same set type, so all later Retrieve and
            // GetElement calls read it the same way.
            path.Set(value, 4);
            return (path);
        }

        #endregion

    }
}
