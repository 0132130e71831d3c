/*
 * Builds and runs the generic host. It registers the job, the Quartz job factory and scheduler
 * factory, and two hosted services, then exposes the built host's configuration through a static
 * property. Configuration is assigned before RunAsync starts the hosted services, so code reading
 * SmtpHost or SmtpPassword finds it set.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;
using WorkerService;
using WorkerService.Jobs;
using WorkerService.JobFactory;
using WorkerService.Schedular;

class Program
{
    internal static IConfiguration Configuration { get; private set; }

    static async Task Main(string[] args)
    {
        await CreateHost(args).RunAsync();
    }

    internal static IHost CreateHost(string[] args)
    {
        var host = Host.CreateDefaultBuilder(args).ConfigureServices(services =>
        {
            services.AddScoped<NotificationJob, NotificationJob>();
            services.AddSingleton<IJobFactory, MyJobFactory>();
            services.AddSingleton<ISchedulerFactory, StdSchedulerFactory>();
            services.AddHostedService<MySchedular>();
            services.AddHostedService<Worker>();
        }).Build();
        // Read from the built container; before this line runs, Configuration is null.
        Configuration = host.Services.GetRequiredService<IConfiguration>();
        return host;
    }

}
