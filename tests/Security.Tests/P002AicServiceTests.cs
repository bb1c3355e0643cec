using System;
using System.Linq;
using System.Net;
using AccessInformationCenter.Model;
using AccessInformationCenter.Service;
using AccessInformationCenter.Web;
using Xunit;

namespace Security.Tests
{
    [Collection("AicConfig")]
    public class P002AicServiceTests
    {
        private class StartableTaskService : TaskService
        {
            public void Start() => OnStart(new string[0]);
            public void Stop() => OnStop();
        }

        private static HttpStatusCode? Get(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url + "status");
            request.Timeout = 5000;
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return response.StatusCode;
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse response)
            {
                return response.StatusCode;
            }
            catch (WebException)
            {
                return null;
            }
        }

        [Fact]
        public void Start_ServesTheConfiguredBindingUrlUntilStop()
        {
            var service = new StartableTaskService();
            service.Start();
            string url = ConfigurationFile.BindingUrl;
            try
            {
                Assert.StartsWith("http://127.0.0.1:", url);
                // The web server thread starts with the service; the stand-in answers 404 to every path.
                HttpStatusCode? status = null;
                for (int i = 0; i < 50 && status == null; i++)
                {
                    System.Threading.Thread.Sleep(100);
                    status = Get(url);
                }
                Assert.Equal(HttpStatusCode.NotFound, status);
            }
            finally
            {
                service.Stop();
            }
            Assert.Null(Get(url));
        }

        [Fact]
        public void DigestGroupsPendingRequestsByApproverOldestFirstAndSkipsThoseWithoutOne()
        {
            var pending = new[]
            {
                new ReminderDigest.PendingRequest { AccountName = "bob", ResourceName = "Finance", ApproverEmail = "Ann@corp.test", RequestDate = new DateTime(2026, 3, 2) },
                new ReminderDigest.PendingRequest { AccountName = "eve", ResourceName = "Sales", ApproverEmail = null, RequestDate = new DateTime(2026, 3, 1) },
                new ReminderDigest.PendingRequest { AccountName = "joe", ResourceName = "HR", ApproverEmail = "ann@corp.test ", RequestDate = new DateTime(2026, 3, 1) },
                new ReminderDigest.PendingRequest { AccountName = "kim", ResourceName = "HR", ApproverEmail = "max@corp.test", RequestDate = new DateTime(2026, 3, 3) },
            };

            var digests = ReminderDigest.GroupByApprover(pending).ToList();

            Assert.Equal(2, digests.Count);
            Assert.Equal(new[] { "joe", "bob" }, digests[0].Select(r => r.AccountName));
            Assert.Equal(new[] { "kim" }, digests[1].Select(r => r.AccountName));
        }
    }
}
