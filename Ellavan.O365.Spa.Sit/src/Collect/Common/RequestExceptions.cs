// Written from RequestExceptionHelper, which throws them by error code, and the collectors that
// catch them: the kinds of RequestException, carrying what it carries.
namespace Ellavan.O365.Spa.Sit.Collect.Common
{
    /// <summary>SharePoint refused the request (access denied).</summary>
    class RequestAccessDeniedException : RequestException
    {
        public RequestAccessDeniedException(string message, long code, string typeName) : base(message, code, typeName)
        {
        }
    }

    /// <summary>SharePoint answered with its unknown error code (-1).</summary>
    class RequestUnknownErrorException : RequestException
    {
        public RequestUnknownErrorException(string message, long code, string typeName) : base(message, code, typeName)
        {
        }
    }

    /// <summary>The request needs more resources than SharePoint allows; the callers retry it in smaller parts.</summary>
    class RequestUsesTooManyResourcesException : RequestException
    {
        public RequestUsesTooManyResourcesException(string message, long code, string typeName) : base(message, code, typeName)
        {
        }
    }
}
