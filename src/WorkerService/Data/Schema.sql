-- The database that DbOperations and NotificationJob use (SQL Server).
CREATE TABLE [SourceMaster] (Id int PRIMARY KEY, Name varchar(100) NOT NULL, DataRetentionPeriod int NOT NULL);
CREATE TABLE [SourceContact] (Id int PRIMARY KEY, Email varchar(100), SourceId int NOT NULL REFERENCES [SourceMaster] (Id), isactive char(1) NOT NULL);
CREATE TABLE [DataSubjectMonitoring] (SubjectCode int NOT NULL, SourceId int NOT NULL REFERENCES [SourceMaster] (Id),
    FirstName varchar(100), LastName varchar(100), Phone varchar(50), Address varchar(200), Email varchar(100),
    Organisation varchar(100), OrganisationRef varchar(100), ConsentDate date NOT NULL, AgeValue varchar(10), Status varchar(50),
    PRIMARY KEY (SourceId, SubjectCode));
CREATE TABLE [ExpiredEmailSent] (SubjectId int NOT NULL, Source varchar(100), UserEmail varchar(100), SentOn datetime NOT NULL);
GO
-- Expirydate: days left until consent (ConsentDate plus the source's DataRetentionPeriod in months) expires.
CREATE PROCEDURE GetConsentExpiredEmail AS
SELECT s.Name AS Source, d.Email, d.SubjectCode, d.FirstName, d.LastName, d.Phone, d.Address, d.Organisation,
    d.OrganisationRef, d.ConsentDate, s.DataRetentionPeriod,
    DATEDIFF(DAY, GETDATE(), DATEADD(MONTH, s.DataRetentionPeriod, d.ConsentDate)) AS Expirydate, d.AgeValue
FROM [DataSubjectMonitoring] d JOIN [SourceMaster] s ON s.Id = d.SourceId
GO
CREATE PROCEDURE SendExpiredToEmailUser @useremail varchar(100), @source varchar(100), @SubjectId int AS
INSERT INTO [ExpiredEmailSent] (SubjectId, Source, UserEmail, SentOn) VALUES (@SubjectId, @source, @useremail, GETDATE())
GO
CREATE PROCEDURE UpdateDataSubjectMonitoringStatus @Status varchar(50), @source varchar(100), @SubjectId int AS
UPDATE [DataSubjectMonitoring] SET Status = @Status
WHERE SubjectCode = @SubjectId AND SourceId = (SELECT Id FROM [SourceMaster] WHERE Name = @source)
GO
