/*
 * Exception for a failed module operation that carries an ErrorCode and the module name. The
 * two-argument constructor builds its message from a resource template chosen by the code, while
 * the other constructors take a message from the caller. Only the code is exposed through a
 * property; the module name is stored but not read in this class.
 */
#region

using System;
using System.Runtime.Serialization;
using Ellavan.Common.Powershell.Properties;

#endregion

namespace Ellavan.Common.Powershell.ModuleInstallation.Exceptions
{
    public class ModuleException : Exception
    {
        private readonly ErrorCode _code;
        private readonly string _moduleName;

        public ModuleException(ErrorCode code, string moduleName)
            : base(GetMessage(code, moduleName))
        {
            _code = code;
            _moduleName = moduleName;
        }

        public ModuleException(ErrorCode code, string message, string moduleName) : base(message)
        {
            _code = code;
            _moduleName = moduleName;
        }

        public ModuleException(ErrorCode code, string message, Exception innerException, string moduleName)
            : base(message, innerException)
        {
            _code = code;
            _moduleName = moduleName;
        }

        /// <summary>
        /// Unlike the usual serialization constructor, this one also takes the code and module name
        /// from the caller, since neither is read from the SerializationInfo.
        /// </summary>
        protected ModuleException(ErrorCode code, SerializationInfo info, StreamingContext context, string moduleName)
            : base(info, context)
        {
            _code = code;
            _moduleName = moduleName;
        }

        public ErrorCode Code
        {
            get { return _code; }
        }

        /// <summary>
        /// The module name is the single format argument; any code other than the four named ones
        /// falls back to the generic unknown-error template.
        /// </summary>
        private static string GetMessage(ErrorCode x, string y)
        {
            switch (x)
            {
                case ErrorCode.E_FAIL_IMPORT:
                    return string.Format(Resources.PowershellModuleNotImportedException, y);
                case ErrorCode.E_FAIL_GET:
                    return string.Format(Resources.PowershellGetModuleException, y);
                case ErrorCode.E_FAIL_UPDATE:
                    return string.Format(Resources.PowershellUpdateModuleException, y);
                case ErrorCode.E_FAIL_INSTALL:
                    return string.Format(Resources.PowershellInstallModuleException, y);
                default:
                    return string.Format(Resources.PowershellModuleUnknownException, y);
            }
        }
    }
}
