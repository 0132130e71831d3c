using System.Linq;
using WorkerService.Data;
using Xunit;

namespace WorkerService.Tests
{
    public class DbOperationsTests
    {
        [Fact]
        public void ListsSourcesByNameAndOnlyActiveContacts()
        {
            // The host is never started; building it passes in the connection string for port
            // 14331.
            using var host = StandIn.Database(14331);
            var dbops = new DbOperations();

            Assert.Equal(new[] { (1, "CRM"), (2, "SPM") }, dbops.GetAllSourceList("").Select(s => (s.Id, s.Source)));
            Assert.Equal(new[] { (1, "crm.owner@example.com", 1), (3, "spm.owner@example.com", 2) },
                dbops.GetAllSourceContactList().Select(c => (c.Id, c.Email, c.SourceId)));
        }
    }
}
