/*
 * Lets any object call ClassToString directly as an extension; the output and omit rules are those
 * of ClassTraceHelper.ClassToString.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common.Tracing;

namespace Ellavan.ADA.Common
{
    public static class TypeExtensions
    {
        public static string ClassToString(this object someClass, IEnumerable<string> omitFieldsAndProperties)
        {
            return ClassTraceHelper.ClassToString(someClass, omitFieldsAndProperties);
        }
    }
}
