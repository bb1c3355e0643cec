using System;

namespace Ellavan.ADA.Common.Validation
{
    /// <summary>
    /// Thrown by ValidationResultChecker when the scope's last initial or summary collection failed; the AD
    /// container workflows (006) recognise it and do not log it again.
    /// </summary>
    public class ValidationFailedException : Exception
    {
        public ValidationFailedException(string message) : base(message)
        {
        }
    }
}
