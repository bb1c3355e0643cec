using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Ellavan.IUT.Library;
using Ellavan.IUT.Library.Events;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 005 InactiveUserReportMailer (internal: reached by reflection, as its program is not in the tree)
    /// mailing the tracker's report to a loopback SMTP sink.
    /// </summary>
    public class P005InactiveUserReportMailerTests : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly List<string> mails = new List<string>();
        readonly List<Event> events = new List<Event>();

        class Events : IEventWriter
        {
            public List<Event> List;
            public void WriteEvent(Event e) { List.Add(e); }
        }

        public P005InactiveUserReportMailerTests()
        {
            listener.Start();
            Task.Run(() => Serve());
        }

        public void Dispose() { listener.Stop(); }

        [Fact]
        public void ReportOfTheKeptUsersReachesEachAdministrator()
        {
            var mailer = Send(false, "admin@example.local", "ops@example.local");

            Assert.Equal("", LastError(mailer));
            Assert.Equal(2, mails.Count);
            foreach (string mail in mails)
            {
                Assert.Contains("Subject: Inactive users: example.local (Plan 1)", mail);
                string body = Body(mail);
                // Sorted by account; the disabled user without an action is left out.
                Assert.Matches("adoe.*Disabled.*jsmith", body);
                Assert.DoesNotContain("bgone", body);
            }
            Assert.Contains("To: admin@example.local", mails[0]);
            Assert.Contains("To: ops@example.local", mails[1]);
        }

        [Fact]
        public void MalformedAddressIsReportedAndTheOthersStillGetTheReport()
        {
            var mailer = Send(false, "ops_example.local", "admin@example.local");

            Assert.Single(mails);
            Assert.Contains("To: admin@example.local", mails[0]);
            Assert.Contains("ops_example.local", Assert.Single(events).Message);
            Assert.Equal("", LastError(mailer)); // reset for each address: the last one went out
        }

        [Fact]
        public void CsvReportTravelsAsAttachmentAndItsFileIsDeleted()
        {
            Send(true, "admin@example.local");

            string mail = Assert.Single(mails);
            Assert.Contains("example.local001", mail); // the attachment's name (LocalizedText001 decodes nothing)
            Assert.Contains("Domain,Account,Enabled,Action\nexample.local,adoe,False,Disabled\nexample.local,jsmith,True,\n",
                Body(mail, 1).Replace(Environment.NewLine, "\n"));
            Assert.False(File.Exists("example.local001"));
        }

        object Send(bool csv, params string[] admins)
        {
            var task = new CTaskInfo { strDomainName = "example.local", MPName = "Plan 1", strSmtpServer = "127.0.0.1",
                nSmtpPort = ((IPEndPoint)listener.LocalEndpoint).Port, strSmtpUser = "tracker", IsUseCSV = csv,
                templateFolder = Path.Combine(Path.GetDirectoryName(typeof(Globals).Assembly.Location), "Templates") };
            task.lstAdminAddrs.AddRange(admins);
            var users = new ArrayList {
                new ADInactUserTracker.SUserInfo { domainName = "example.local", sAMAccountName = "jsmith", Enabled = true },
                new ADInactUserTracker.SUserInfo { domainName = "example.local", sAMAccountName = "bgone", Enabled = false },
                new ADInactUserTracker.SUserInfo { domainName = "example.local", sAMAccountName = "adoe", Enabled = false, userOutReportInfo = "Disabled" } };
            Type type = Assembly.Load("InactiveUserReportMailer").GetType("InactiveUserReportMailer", true);
            object mailer = Activator.CreateInstance(type, new Events { List = events });
            type.GetMethod("SendBatchedReports").Invoke(mailer, new object[] { task, users });
            return mailer;
        }

        static string LastError(object mailer) => (string)mailer.GetType().GetField("LastError").GetValue(mailer);

        /// <summary>The <paramref name="index"/>th base64 part of a mail, decoded.</summary>
        static string Body(string mail, int index = 0)
        {
            var parts = Regex.Matches(mail, "Content-Transfer-Encoding: base64\r\n(?:[^\r\n]+\r\n)*\r\n([A-Za-z0-9+/=\r\n]+)", RegexOptions.IgnoreCase);
            return Encoding.UTF8.GetString(Convert.FromBase64String(parts[index].Groups[1].Value.Replace("\r\n", "")));
        }

        /// <summary>A minimal SMTP sink: accepts every command and keeps each message's data.</summary>
        void Serve()
        {
            try
            {
                while (true)
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                        writer.WriteLine("220 sink");
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            string command = line.ToUpperInvariant();
                            if (command.StartsWith("DATA"))
                            {
                                writer.WriteLine("354 go on");
                                var data = new StringBuilder();
                                while ((line = reader.ReadLine()) != null && line != ".")
                                    data.Append(line).Append("\r\n");
                                lock (mails) mails.Add(data.ToString());
                                writer.WriteLine("250 ok");
                            }
                            else if (command.StartsWith("QUIT")) { writer.WriteLine("221 bye"); break; }
                            else writer.WriteLine("250 ok");
                        }
                    }
            }
            catch (Exception) { } // the listener was stopped
        }
    }
}
