/*
 * Starts the program's real host and checks that its MySchedular has NotificationJob under
 * NotificationJob1/group1, with one trigger next firing at 07:25 local time, and that stopping the
 * host shuts the scheduler down.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Quartz;
using WorkerService.Jobs;
using WorkerService.Schedular;
using Xunit;

namespace WorkerService.Tests
{
    public class HostTests
    {
        [Fact]
        public async Task HostSchedulesNotificationJobDailyAt0725AndShutsItDownOnStop()
        {
            using var host = Program.CreateHost(new string[0]);
            await host.StartAsync();
            var schedular = host.Services.GetServices<IHostedService>().OfType<MySchedular>().Single();
            var key = new JobKey("NotificationJob1", "group1");

            Assert.Equal(typeof(NotificationJob), (await schedular.Scheduler.GetJobDetail(key)).JobType);
            var trigger = (await schedular.Scheduler.GetTriggersOfJob(key)).Single();
            // The next fire time comes in UTC, so it is turned into local time before its time of
            // day is compared.
            Assert.Equal(new TimeSpan(7, 25, 0), trigger.GetNextFireTimeUtc().Value.LocalDateTime.TimeOfDay);

            await host.StopAsync();
            Assert.True(schedular.Scheduler.IsShutdown);
        }
    }
}
