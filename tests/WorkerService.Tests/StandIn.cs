/*
 * Test helpers: Database starts a TdsServer on the given port, loaded with Schema.sql and
 * sample-data.sql, and builds the host pointed at it. RunNotificationJob starts that host, fires
 * NotificationJob1 at once and waits for it. Query reads rows through Connections. The assembly
 * attribute runs tests one at a time, since they share files and process-wide settings.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Quartz;
using Quartz.Listener;
using Stubs;
using WorkerService.Schedular;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WorkerService.Tests
{
    static class StandIn
    {
        /// <summary>Starts the SQL Server stand-in with the schema and sample data, and builds the program's host against it.</summary>
        public static IHost Database(int port, params string[] args)
        {
            var server = new TdsServer(port);
            server.Load("Schema.sql");
            server.Load("sample-data.sql");
            server.Start();
            return Program.CreateHost([$"--ConnectionStrings:CALTARIXLiveConnString=Server=localhost,{port};User ID=test;Password=;Encrypt=False", .. args]);
        }

        /// <summary>Starts the host, fires its scheduled NotificationJob now, waits for it to finish and stops the host.</summary>
        public static async Task RunNotificationJob(IHost host)
        {
            await host.StartAsync();
            var scheduler = host.Services.GetServices<IHostedService>().OfType<MySchedular>().Single().Scheduler;
            var finished = new Finished();
            // The listener is added before triggering, so it cannot miss the run.
            scheduler.ListenerManager.AddJobListener(finished);
            await scheduler.TriggerJob(new JobKey("NotificationJob1", "group1"));
            await finished.Done.Task.WaitAsync(TimeSpan.FromSeconds(60));
            await host.StopAsync();
        }

        /// <summary>Each row that the query gives, its values joined by "|".</summary>
        public static List<string> Query(string sql)
        {
            using var conn = new SqlConnection(DatabaseLayer.Connections.CALTARIXLiveConnString);
            conn.Open();
            using var reader = new SqlCommand(sql, conn).ExecuteReader();
            var rows = new List<string>();
            while (reader.Read())
                rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue)));
            return rows;
        }

        class Finished : JobListenerSupport
        {
            public readonly TaskCompletionSource Done = new();

            public override string Name => "finished";

            public override Task JobWasExecuted(IJobExecutionContext context, JobExecutionException jobException, CancellationToken cancellationToken = default)
            {
                // Quartz calls this whether or not the job threw, so a failing job still ends the
                // wait; TrySetResult ignores any later run.
                Done.TrySetResult();
                return Task.CompletedTask;
            }
        }
    }
}
