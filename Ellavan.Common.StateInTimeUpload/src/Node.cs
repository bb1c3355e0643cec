/*
 * Tree node carrying a Guid, a type string and a sealed flag, with a child collection that builds
 * the hierarchy held in HierarchicalData.Data.
 */
using System;
using System.Collections.ObjectModel;

namespace Ellavan.Common.StateInTimeUpload
{
    public class Node
    {
        #region Fields

        private Guid guid;
        private string type;
        /// <summary>
        /// The trailing underscore is needed because sealed is a C# keyword.
        /// </summary>
        private bool sealed_;
        /// <summary>
        /// The collection is created with the node and has no setter, so it is never null. Callers
        /// add and remove children through the returned instance.
        /// </summary>
        private readonly Collection<Node> children = new Collection<Node>();

        #endregion

        #region Constructors

        public Node()
        {
        }

        #endregion

        #region Public methods

        public System.Guid Guid
        {
            get
            {
                return this.guid;
            }
            set
            {
                this.guid = value;
            }
        }

        public String Type
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }

        public Boolean Sealed
        {
            get
            {
                return this.sealed_;
            }
            set
            {
                this.sealed_ = value;
            }
        }

        public Collection<Node> Children
        {
            get
            {
                return this.children;
            }
        }

        #endregion
    }
}
