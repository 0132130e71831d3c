/*
 * Quartz job factory that builds each job by reflection from its job type, so every job needs a
 * public parameterless constructor; returning a job releases nothing.
 */
using Quartz;
using Quartz.Spi;
using System;

namespace WorkerService.JobFactory
{
    internal class MyJobFactory : IJobFactory
    {
        public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
        {
            var job = Activator.CreateInstance(bundle.JobDetail.JobType);
            return job as IJob;
        }

        public void ReturnJob(IJob job)
        {
        }
    }
}
