using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Stubs;
using Xunit;

namespace WorkerService.Tests
{
    public class NotificationJobTests
    {
        /// <summary>
        /// ToShortDateString follows the current culture, and any slashes in it become underscores
        /// to form today's log file name.
        /// </summary>
        static readonly string EventLog = AppContext.BaseDirectory + "\\Logs\\AppEventLog_" + DateTime.Now.Date.ToShortDateString().Replace('/', '_') + ".txt";

        [Fact]
        public async Task MailsTheSubjectsThreeAndSevenDaysFromExpiryOnceAndRecordsEachSend()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            using var stop = new CancellationTokenSource();
            var mailServer = new MailServer(folder).StartAsync(Path.Combine(folder, "localhost.pem"), stop.Token);
            ServicePointManager.ServerCertificateValidationCallback = (_, _, _, _) => true;
            try
            {
                using var host = StandIn.Database(14332, "--SmtpHost=localhost");
                await StandIn.RunNotificationJob(host);
            }
            finally
            {
                stop.Cancel();
                // ContinueWith waits for the server to stop without rethrowing however it ended,
                // such as by cancellation.
                await mailServer.ContinueWith(_ => { });
            }

            var mail = File.ReadAllText(Directory.GetFiles(folder, "*.eml").Single());
            Assert.StartsWith("X-Envelope-To: ann@example.com, ben@example.com\r\n", mail);
            Assert.DoesNotContain("\r\nTo:", mail);
            // Takes the text after the text/html header, skips its own header lines up to the
            // first blank line, and stops at the next boundary; that part is base64.
            var html = mail.Split("Content-Type: text/html")[1].Split("\r\n\r\n")[1].Split("--")[0];
            Assert.Equal(File.ReadAllText("MessageTemplate/ExpiryNotifyDSMonitoring.html"), Encoding.UTF8.GetString(Convert.FromBase64String(html)));
            foreach (var image in new[] { "myImageID3", "myImageIDfb", "myImageIDinsta" })
                Assert.Contains($"Content-ID: <{image}>", mail);

            Assert.Equal(new[] { "101|CRM|ann@example.com", "102|CRM|ben@example.com" },
                StandIn.Query("SELECT SubjectId, Source, UserEmail FROM [ExpiredEmailSent] ORDER BY SubjectId"));
            Assert.Equal(new[] { "101|Sent", "102|Sent", "103|", "104|", "105|", "106|" },
                StandIn.Query("SELECT SubjectCode, Status FROM [DataSubjectMonitoring] ORDER BY SubjectCode"));
            Assert.Contains("15minutesrun", File.ReadAllLines(EventLog));
        }

        [Fact]
        public async Task MarksTheSubjectsSendingFailedWhenTheMailServerCannotBeReached()
        {
            using var host = StandIn.Database(14333, "--SmtpHost=localhost");
            await StandIn.RunNotificationJob(host);

            Assert.Equal(new[] { "101|Sending Failed", "102|Sending Failed", "103|", "104|", "105|", "106|" },
                StandIn.Query("SELECT SubjectCode, Status FROM [DataSubjectMonitoring] ORDER BY SubjectCode"));
            Assert.Empty(StandIn.Query("SELECT * FROM [ExpiredEmailSent]"));
        }

        [Fact]
        public async Task LogsWhyTheJobStoppedWhenTheMessageTemplateIsMissing()
        {
            using var host = StandIn.Database(14334, "--SmtpHost=localhost");
            File.Delete(EventLog);
            // The finally restores the template even if the run throws.
            File.Move("MessageTemplate/ExpiryNotifyDSMonitoring.html", "template.html");
            try
            {
                await StandIn.RunNotificationJob(host);
            }
            finally
            {
                File.Move("template.html", "MessageTemplate/ExpiryNotifyDSMonitoring.html");
            }

            Assert.Contains("System.IO.FileNotFoundException", File.ReadAllText(EventLog));
        }
    }
}
