/*
 * A hosted service that builds a Quartz scheduler when the host starts. It takes the scheduler
 * factory and job factory from dependency injection, registers NotificationJob under a daily cron
 * trigger, starts the scheduler, and shuts it down when the host stops.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;
using System;
using System.Threading;
using System.Threading.Tasks;
using WorkerService.Jobs;

namespace WorkerService.Schedular
{
    partial class MySchedular : IHostedService
    {
        private readonly IServiceProvider serviceProvider;

        public MySchedular(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Stays null until StartAsync has assigned it.
        /// </summary>
        public IScheduler Scheduler { get; set; }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            Scheduler = await GetScheduleAsync(cancellationToken);
            await Scheduler.Start();
        }

        private async Task<IScheduler> GetScheduleAsync(CancellationToken cancellationToken)
        {
            var schedulerFactory = serviceProvider.GetRequiredService<ISchedulerFactory>();
            var sched = await schedulerFactory.GetScheduler(cancellationToken);
            var jobFactory = serviceProvider.GetRequiredService<IJobFactory>();
            // Set before the scheduler starts, so each run of NotificationJob is created by the
            // injected job factory.
            sched.JobFactory = jobFactory;
            IJobDetail job = JobBuilder.Create<NotificationJob>().WithIdentity("NotificationJob1", "group1").Build();
            // StartNow only sets the earliest start time, and the cron schedule picks the actual
            // fire times, so a start at 08:00 gives a first run at 07:25 the next day.
            ITrigger trigger = TriggerBuilder.Create().StartNow().WithSchedule(CronScheduleBuilder.DailyAtHourAndMinute(7, 25)).Build();

            await sched.ScheduleJob(job, trigger, cancellationToken);
            return sched;
        }

        /// <summary>
        /// invoked on application termination
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task StopAsync(CancellationToken cancellationToken)
        {
            // This guard covers a stop that comes before StartAsync has set Scheduler.
            if (Scheduler != null)
            {
                await Scheduler.Shutdown();
            }
        }        
    }
}
