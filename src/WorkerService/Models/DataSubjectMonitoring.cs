/*
 * Holds one subject row from GetConsentExpiredEmail, with every value as nullable text, including
 * dates and numbers. NotificationJob uses these property names as DataTable column names, so
 * renaming one breaks its filters and updates.
 */
using WorkerService.Data;

namespace WorkerService.Models
{
    public class DataSubjectMonitoring
    {
        public string? Source { get; set; }

        public string? SubjectId { get; set; }

        public string? FirstName { get; set; }

        public string? LastName { get; set; }

        public string? Phone { get; set; }

        public string? Address { get; set; }
        public string? Email { get; set; }
        public string? Organisation { get; set; }

        public string? OrganisationRef { get; set; }

        public string? ConsentDate { get; set; }

        public string? DataRetentionPeriod { get; set; }

        public string? ExpiryDate { get; set; }

        public string? AgeValue { get; set; }


    }
}
