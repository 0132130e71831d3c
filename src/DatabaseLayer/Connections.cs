/*
 * Reads the CALTARIXLiveConnString entry from Program.Configuration's connection strings on every
 * access.
 */
using Microsoft.Extensions.Configuration;

namespace DatabaseLayer
{
    public static class Connections
    {
        public static string CALTARIXLiveConnString => Program.Configuration.GetConnectionString("CALTARIXLiveConnString");
    }
}
