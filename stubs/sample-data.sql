-- Sample data for the SQL Server stand-in (SQLite date functions): subjects 3, 7 and 30 days from expiry.
INSERT INTO [SourceMaster] (Id, Name, DataRetentionPeriod) VALUES (1, 'CRM', 12), (2, 'SPM', 24);
INSERT INTO [SourceContact] (Id, Email, SourceId, isactive) VALUES
    (1, 'crm.owner@example.com', 1, 'Y'), (2, 'former.owner@example.com', 1, 'N'), (3, 'spm.owner@example.com', 2, 'Y');
INSERT INTO [DataSubjectMonitoring] (SubjectCode, SourceId, FirstName, LastName, Email, ConsentDate) VALUES
    (101, 1, 'Ann', 'Three', 'ann@example.com', date('now', 'localtime', '+3 days', '-12 months')),
    (102, 1, 'Ben', 'Seven', 'ben@example.com', date('now', 'localtime', '+7 days', '-12 months')),
    (103, 1, 'Cat', 'Thirty', 'cat@example.com', date('now', 'localtime', '+30 days', '-12 months')),
    (104, 2, 'Dan', 'Spm', 'dan@example.com', date('now', 'localtime', '+3 days', '-24 months')),
    (105, 1, 'Eve', 'NoEmail', '', date('now', 'localtime', '+7 days', '-12 months')),
    (106, 1, 'Fay', 'NullEmail', NULL, date('now', 'localtime', '+3 days', '-12 months'));
