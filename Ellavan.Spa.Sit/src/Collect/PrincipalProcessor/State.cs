/*
 * Holds the mutable per-principal record that PrincipalsMap stores and returns by reference, so a
 * change made through one lookup key is seen through the principal's other keys.
 */
using Common.Logging;
using Ellavan.Spa.Sit.Collect.SPGroupProcessor;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using System.Diagnostics.CodeAnalysis;

namespace Ellavan.Spa.Sit.Collect.PrincipalProcessor
{
    internal class State
    {
        private ResolveState _resState;
        private ProcessState _procState;
        private int _id;

        public ResolveState ResolveState
        {
            get
            {
                return _resState;
            }
            set
            {
                _resState = value;
            }
        }
        public ProcessState ProcessState
        {
            get
            {
                return _procState;
            }
            set
            {
                _procState = value;
            }
        }
        /// <summary>
        /// The Id comes first in PrincipalsMap's debug text, ahead of the resolve and process
        /// states.
        /// </summary>
        public int Id 
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }
    }
}
