/*
 * Plain data classes made only of auto-properties, with no constructors, validation or methods, so
 * any checking of values is left to the code that fills and reads them. JobMetadata describes a
 * scheduled job by id, type, name and cron expression. SourceContact and SourceMaster are keyed by
 * int Ids. Onboarding is a wide record in which every field, including ids, dates and ratings, is
 * a string.
 */
using System;

namespace WorkerService.Models
{
    public class JobMetadata
    {
        /// <summary>
        /// JobId is the only member of this class with a setter; the other three are get-only with
        /// no constructor here to assign them.
        /// </summary>
        public Guid JobId { get; set; }
        public Type JobType { get; }          
        public string JobName { get; }       
        /// <summary>
        /// Kept as a plain string, so nothing here checks that it is a valid cron expression.
        /// </summary>
        public string CronExpression { get; }
    }

    public class SourceContact
    {

        public int Id { get; set; }
        /// <summary>
        /// SourceId has the same int type as SourceMaster.Id, but this class does not enforce any
        /// link between the two.
        /// </summary>
        public int SourceId { get; set; }
        public string UserName { get; set; }
        public string Responsibility { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string CreatedBy { get; set; }
        public string LastModifiedBy { get; set; }
    }

    public class SourceMaster
    {
        public int Id { get; set; }
        public string Source { get; set; }
        /// <summary>
        /// Held as text, so no unit or format for the period is enforced here.
        /// </summary>
        public string DataRetentionPeriod { get; set; }
    }

    public class Onboarding
    {
        /// <summary>
        /// Unlike the int Ids of the other classes, this Id is a string.
        /// </summary>
        public string Id { get; set; }
        public string Organisation { get; set; }
        public string Address { get; set; }
        public string Country { get; set; }
        public string KeyContact { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string Website { get; set; }
        public string CompanyRegistrationID { get; set; }
        public string VendorTypeId { get; set; }
        public string VendorType { get; set; }
        /// <summary>
        /// All probability, severity and rating fields are strings, so any numeric comparison or
        /// sorting needs the caller to parse them first.
        /// </summary>
        public string SProbability { get; set; } 
        public string SSeverity { get; set; } 
        public string SRiskRating { get; set; } 
        public string SEProbability { get; set; } 
        public string SESeverity { get; set; } 
        public string SERiskRating { get; set; } 
        public string SRiskRatingValue { get; set; } 
        public string Aggregated { get; set; } 
        public string SERiskRatingValue { get; set; } 
        public string FSRiskRatingValue { get; set; } 
        public string ORRiskRatingValue { get; set; } 
        public string RCRiskRatingValue { get; set; } 
        public string CCRiskRatingValue { get; set; } 
        public string FPRiskRatingValue { get; set; } 
        public string FSProbability { get; set; }
        public string FSSeverity { get; set; }
        public string FSRiskRating { get; set; }
        public string ORProbability { get; set; }
        public string ORSeverity { get; set; }
        public string ORRiskRating { get; set; }
        public string RCProbability { get; set; }
        public string RCSeverity { get; set; }
        public string RCRiskRating { get; set; }
        public string CCProbability { get; set; }
        public string CCSeverity { get; set; }
        public string CCRiskRating { get; set; }
        public string FPProbability { get; set; }
        public string FPSeverity { get; set; }
        public string FPRiskRating { get; set; }

        public string DatasScurityResponsibility { get; set; }
        public string SecurityDirectionML { get; set; }
        public string HealthCareServices { get; set; }
        public string BusinessContinuityPlan { get; set; }
        public string DocumentedPolicies { get; set; }
        public string ScreenEmployees { get; set; }
        public string Address2 { get; set; }
        public string StatusId { get; set; }
        public string OnboardingUID { get; set; }

        /// <summary>
        /// A string rather than a DateTime, so any date format is set by whoever writes it.
        /// </summary>
        public string NextReviewDate { get; set; }
        /// <summary>
        /// No separator is defined here, and nothing keeps the id list and the name list in step.
        /// </summary>
        public string CountryIdList { get; set; }
        public string CountryNameList { get; set; }
        public string InspectionMethod111Id { get; set; }
        public string InspectionMethod112Id { get; set; }
        public string InspectionMethod711Id { get; set; }
        public string InspectionMethod712Id { get; set; }
        public string InspectionMethod1Id { get; set; }
        public string InspectionMethod2Id { get; set; }
        public string SubcontractorActivities { get; set; }

        public string LastName { get; set; }
        public string Email { get; set; }
        public string OnboardingDate { get; set; }

        /// <summary>
        /// SourceContact names its matching field LastModifiedBy, so mapping code cannot assume
        /// both classes use the same property name.
        /// </summary>
        public string CreatedBy { get; set; }
        public string ModifiedBy { get; set; }


    }
}
