// Part of PENLib, missing from the tree and written from its callers (137 PEN provider's console and
// wizard pages): the notifier's dialogs, in their plainest working form.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Net.Mail;
using System.Windows.Forms;
using EllaVanLib.Forms;

namespace PENLib
{
    /// <summary>The editor of a notification template file; the task is the one the template is for.</summary>
    public class PenTemplateEditor : EllaVanLib.CTemplateEditorDlg
    {
        public PenTemplateEditor(CTaskInfo taskInfo, string file)
            : base(file)
        {
            Text += " (" + taskInfo.StrDomainName + ")";
        }
    }

    /// <summary>The groups (their names or SIDs) the notifications are filtered by; the list changes only on OK.</summary>
    public class GroupSelectionDialog : ListEditorDialog
    {
        public GroupSelectionDialog(List<string> groups)
            : base("Groups", "Groups, one a line:", groups)
        {
            FormClosed += delegate
            {
                if (DialogResult != DialogResult.OK)
                    return;
                groups.Clear();
                groups.AddRange(Items);
            };
        }
    }

    /// <summary>The SMS notifications' settings: the days before expiry and the directory property holding the number.</summary>
    public class CustomizeTextTemplatesForUserNotificationsForm : Form
    {
        public TextBox ebExpDayIntervalOwners;
        public TextBox cntbFirstInterval;
        public TextBox cntbSecondInterval;
        public TextBox cntbThirdInterval;
        public RadioButton rBtnOneNotify;
        private readonly RadioButton rBtnPeriodicNotify;
        public TextBox tbPropertyName;
        public TextBox tbProviderName;

        public CustomizeTextTemplatesForUserNotificationsForm(CTaskInfo taskInfo, bool fullVersion)
        {
            Text = "SMS notifications";
            Width = 380;
            Height = 300;
            int y = 10;
            ebExpDayIntervalOwners = Field("Days before expiry:", taskInfo.NSmsDayExpPeriodNotify[0].ToString(), ref y);
            rBtnOneNotify = new RadioButton { Text = "One notification", Location = new Point(10, y), AutoSize = true, Checked = taskInfo.BSmsSingleUsrExp };
            rBtnPeriodicNotify = new RadioButton { Text = "Notify on these days too:", Location = new Point(160, y), AutoSize = true, Checked = !taskInfo.BSmsSingleUsrExp };
            Controls.AddRange(new Control[] { rBtnOneNotify, rBtnPeriodicNotify });
            y += 28;
            cntbFirstInterval = Field("First:", taskInfo.NSmsDayExpPeriodNotify[1].ToString(), ref y);
            cntbSecondInterval = Field("Second:", taskInfo.NSmsDayExpPeriodNotify[2].ToString(), ref y);
            cntbThirdInterval = Field("Third:", taskInfo.NSmsDayExpPeriodNotify[3].ToString(), ref y);
            tbPropertyName = Field("Directory property of the number:", taskInfo.StrPropertyForEmailAdress, ref y);
            tbProviderName = Field("SMS provider:", taskInfo.StrProvider, ref y);
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(180, y) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(265, y) };
            Controls.AddRange(new Control[] { ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private TextBox Field(string caption, string value, ref int y)
        {
            Controls.Add(new Label { Text = caption, Location = new Point(10, y + 3), AutoSize = true });
            TextBox box = new TextBox { Text = value ?? string.Empty, Location = new Point(200, y), Width = 150 };
            Controls.Add(box);
            y += 28;
            return box;
        }
    }

    /// <summary>Sends a test mail through the console's SMTP settings and tells how it went.</summary>
    public static class VerifyMail
    {
        /// <summary>
        /// Mails a test message to each of the recipients (separated by ';', ',' or spaces). Implicit
        /// SSL is not supported by the mail client here: such a server fails the test.
        /// </summary>
        public static bool SmartMailVerify(string recipients, string server, string port, string from, string productName,
            string userName, string password, bool useAuth, bool useSSL, bool useSSLImplicit)
        {
            try
            {
                using (SmtpClient client = new SmtpClient(server, int.Parse(port)) { EnableSsl = useSSL || useSSLImplicit })
                using (MailMessage message = new MailMessage { From = new MailAddress(from), Subject = productName + " test message", Body = "This is a test message from " + productName + "." })
                {
                    if (useAuth)
                        client.Credentials = new NetworkCredential(userName, password);
                    foreach (string recipient in recipients.Split(new[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                        message.To.Add(recipient);
                    client.Send(message);
                }
                MessageBox.Show("The test message was sent to " + recipients + ".", productName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("The test message could not be sent: " + ex.Message, productName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }
    }

    // The product's licence dialog helper (LicenseHelper) that 137 calls is EllaVanLib.LicenseHelper,
    // where 139 names it too: it was written here first and moved there.
}

namespace PENLib.Utils
{
    public static class ADUtils
    {
        /// <summary>Edits a list of directory objects' names (EllaVanLib.AD_Utils.EditList).</summary>
        public static void EditList(System.Collections.ArrayList list, EllaVanLib.DirectoryObjectPicker.SelectionDialogType type, bool singleSelection, string caption)
        {
            EllaVanLib.AD_Utils.EditList(list, type, singleSelection, caption);
        }
    }
}
