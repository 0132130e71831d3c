/*
 * A BackgroundService whose ExecuteAsync has an empty body, so its task completes at once.
 */
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;
using WorkerService.Models;

namespace WorkerService
{
    public class Worker : BackgroundService
    {      
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {        
        }
    }
}
