using System.Linq;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Sit.Collect.PrincipalProcessor
{
    internal class RequestInfo
    {
        /// <summary>
        /// Parent principal for CurrentPrincipal.
        /// It's used when request is generated during group processing.
        /// For request from Collect functionality exists default parent principal with 0 id.
        /// </summary>
        private readonly PrincipalExt _parent;
        private readonly PrincipalExt _current;
        private readonly MemberSearchRequest _request;
        private int _attemptsCount;

        /// <summary>
        /// The current principal is built from request.Principal with the given id; the parent is
        /// stored as passed and may be null.
        /// </summary>
        public RequestInfo(MemberSearchRequest request, PrincipalExt parentPrincialInfo, int id)
        {
            _request = request;

            _parent = parentPrincialInfo;
            // Reads request.Principal, so a null request throws NullReferenceException here.
            _current = new PrincipalExt { Info = request.Principal, Id = id };
            AttemptsCount = 0;
        }
        /// <summary>
        /// Parent principal for CurrentPrincipal (may be null).
        /// Represents parent principal if processign is performed on particular
        /// group, otherwise returns null.
        /// </summary>
        public PrincipalExt ParentPrincipal
        {
            get
            {
                return _parent;
            }
        }
        /// <summary>
        /// Current principal.
        /// Represents principal created from request structure and the id passed to this class c-tor.
        /// </summary>
        public PrincipalExt Principal
        {
            get
            {
                return _current;
            }
        }
        /// <summary>
        /// MemberSearchRequest structure processed now.
        /// </summary>
        public MemberSearchRequest Request
        {
            get
            {
                return _request;
            }
        }
        /// <summary>
        /// Represents count of already performed attempts for this principal.
        /// </summary>
        public int AttemptsCount
        {
            // Counts attempts already performed for this principal; starts at 0 and is changed
            // only by callers.
            get
            {
                return _attemptsCount;
            }
            set
            {
                _attemptsCount = value;
            }
        }
    }
}
