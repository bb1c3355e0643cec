/*
 * Decides whether audit-log errors are ignored, based on a single registry setting. The value is
 * read and parsed on first use and then cached, and any positive number filters out every error
 * regardless of its text.
 */
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.Common.ErrorHandlers
{
    public class AALErrorFilter: IErrorFilter<string>
    {
        #region Properties

        public bool IgnoreAALErrors
        {
            get
            {
                if (this._intEcrExcludeErrors < 0)
                {
                    string strExcErrors = Shared_Methods.GetProviderRegistryValue (FileFolderOperations.GetProviderProductCode (), "WMIENABLESECURITY", "EcrExcludeErrors");

                    bool isConverted = int.TryParse (strExcErrors, out this._intEcrExcludeErrors);
                }

                return this._intEcrExcludeErrors > 0;
            }
        }

        #endregion

        #region Private fields

        /// <summary>
        /// -1 means the value has not been read yet; a failed parse leaves 0, so the registry is
        /// not read again.
        /// </summary>
        private int _intEcrExcludeErrors = -1;

        #endregion

        public bool FilterError(string error)
        {
            return IgnoreAALErrors;
        }
    }
}
