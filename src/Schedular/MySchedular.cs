using Microsoft.Extensions.Hosting;
using Quartz;
using Quartz.Impl;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace WorkerService.Schedular
{
    partial class MySchedular : IHostedService
    {

        public IScheduler Scheduler { get; set; }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            Scheduler = await GetScheduleAsync(cancellationToken);
            await Scheduler.Start();
        }

        /// <summary>
        /// invoked on application termination
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task StopAsync(CancellationToken cancellationToken)
        {
            if (Scheduler != null)
            {
                await Scheduler.Shutdown();
            }
        }        
    }
}
