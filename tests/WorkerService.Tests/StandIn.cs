using Microsoft.Extensions.Hosting;
using Stubs;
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
    }
}
