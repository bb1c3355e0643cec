/*
 * Converts a distinguished name to canonical form through DsCrackNames. The input is returned
 * unchanged, with a traced warning, when no result or an error status comes back.
 */
namespace Ellavan.ADA.ActiveDirectory.Services {
    using System.Diagnostics;

    public class DnToCnNameTranslator : NameTranslator {
        public override string ConvertName(string name) {
            var resultName = name;
            var input = new[] { name };
            // A null handle with the syntactical-only flag asks for a purely textual conversion,
            // without a directory connection.
            var result = HandleDsCrackNames(System.IntPtr.Zero, DS_NAME_FLAGS.DS_NAME_FLAG_SYNTACTICAL_ONLY,
                DS_NAME_FORMAT.DS_FQDN_1779_NAME, DS_NAME_FORMAT.DS_CANONICAL_NAME, input);
            if (result.Length != 0 && result[0].status == DS_NAME_ERROR.DS_NAME_NO_ERROR) {
                resultName = result[0].pName;
            } else {
                Trace.TraceWarning("Invalid name to translate {0}", name);
            }
            return resultName;
        }
    }
} // end of Ellavan.ADA.ActiveDirectory.Services
