using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;
using WorkerService.Jobs;
using WorkerService.JobFactory;

class Program
{
    static async Task Main(string[] args)
    {
        var services = new ServiceCollection();
        services.AddScoped<NotificationJob, NotificationJob>();
        services.AddSingleton<IJobFactory, MyJobFactory>();
        services.AddSingleton<ISchedulerFactory, StdSchedulerFactory>();

        var serviceProvider = services.BuildServiceProvider();
        var sched_fact = serviceProvider.GetRequiredService<ISchedulerFactory>();
        var sched = await sched_fact.GetScheduler();
        var fact = serviceProvider.GetRequiredService<IJobFactory>();
        sched.JobFactory = fact;
        await sched.Start();
        IJobDetail job = JobBuilder.Create<NotificationJob>().WithIdentity("NotificationJob1", "group1").Build();
        ITrigger trigger = TriggerBuilder.Create().StartNow().WithSchedule(CronScheduleBuilder.DailyAtHourAndMinute(7, 25)).Build();

        await sched.ScheduleJob(job, trigger);
    }

}
