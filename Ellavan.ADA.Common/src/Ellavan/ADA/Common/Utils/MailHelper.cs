/*
 * Filters mail address entries down to the addresses marked as checked, returning them either as
 * an untyped ArrayList or as a list of strings. Both keep the input order and any duplicates, and
 * both throw on a null sequence.
 */
using System.Collections;
using System.Collections.Generic;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.Common.Utils
{
    public static class MailHelper
    {
        public static ArrayList MailAddressesToArray(IEnumerable<MailAddressInfo> mailAddresses)
        {
            MailAddressInfo mai;
            ArrayList result = new ArrayList();

            foreach (MailAddressInfo item in mailAddresses)
            {
                mai = item;
                // Unchecked entries are skipped, and the Mail value is added as it is.
                if (mai.Checked)
                    result.Add(mai.Mail);
            }

            return result;
        }

        public static IList<string> MailAddressesToList(IEnumerable<MailAddressInfo> mailAddresses)
        {
            MailAddressInfo mai;
            List<string> result = new List<string>();

            foreach (MailAddressInfo item in mailAddresses)
            {
                mai = item;
                if (mai.Checked)
                    result.Add(mai.Mail);
            }

            return result;
        }
    }
}
