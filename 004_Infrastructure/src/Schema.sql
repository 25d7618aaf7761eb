-- The service's database: tables and the stored procedures that the repositories call.
CREATE TABLE Monitor (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Code NVARCHAR(100) NOT NULL,
    Title NVARCHAR(100) NOT NULL,
    Description NVARCHAR(4000) NOT NULL,
    Status NVARCHAR(20) NULL,
    Info NVARCHAR(4000) NULL,
    LastReported DATETIME NULL,
    NextReportDeadline DATETIME NULL,
    Percentage DECIMAL(5,2) NULL,
    IsNotified BIT NOT NULL DEFAULT 0
);
CREATE TABLE MonitorHistory (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    MonitorId INT NOT NULL,
    ReportDateTime DATETIME NOT NULL,
    Status NVARCHAR(20) NOT NULL,
    Info NVARCHAR(4000) NULL,
    Percentage DECIMAL(5,2) NULL
);
CREATE TABLE Performance (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    MonitorId INT NOT NULL,
    ResultLimit INT NOT NULL,
    HourLimit INT NOT NULL,
    Info NVARCHAR(4000) NULL
);
CREATE TABLE PerformanceHistory (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    PerformanceId INT NOT NULL,
    ResultValue INT NOT NULL,
    LogTime DATETIME NOT NULL
);
CREATE TABLE Collector (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    MonitorId INT NOT NULL,
    FetchingType NVARCHAR(20) NOT NULL,
    FetchingArgs NVARCHAR(4000) NULL,
    intervall NVARCHAR(200) NULL,
    NextFetch DATETIME NOT NULL,
    NextReportDeadlineDelay NVARCHAR(200) NULL,
    FailedCount INT NOT NULL DEFAULT 0,
    LastKeyValue NVARCHAR(4000) NULL
);
CREATE TABLE Notification (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Status NVARCHAR(20) NOT NULL,
    Info NVARCHAR(4000) NULL,
    NotificationDateTime DATETIME NOT NULL
);
GO
CREATE TYPE IdList AS TABLE (id INT);
GO
CREATE PROCEDURE Monitor_Insert @code NVARCHAR(100), @title NVARCHAR(100), @description NVARCHAR(4000) AS
INSERT INTO Monitor (Code, Title, Description) VALUES (@code, @title, @description);
SELECT CAST(SCOPE_IDENTITY() AS INT) AS Id;
GO
CREATE PROCEDURE Monitor_Select AS
SELECT Id, Code, Title, Description, Status, Info, LastReported, NextReportDeadline, Percentage FROM Monitor ORDER BY Id;
GO
CREATE PROCEDURE Monitor_Update @id INT, @code NVARCHAR(100), @title NVARCHAR(100), @description NVARCHAR(4000) AS
UPDATE Monitor SET Code = @code, Title = @title, Description = @description WHERE Id = @id;
SELECT CAST(CASE WHEN EXISTS (SELECT 1 FROM Monitor WHERE Id = @id) THEN 1 ELSE 0 END AS BIT) AS Result;
GO
CREATE PROCEDURE Monitor_Delete @id INT AS
SELECT CAST(CASE WHEN EXISTS (SELECT 1 FROM Monitor WHERE Id = @id) THEN 1 ELSE 0 END AS BIT) AS Result;
DELETE FROM Monitor WHERE Id = @id;
GO
CREATE PROCEDURE MonitorHistory_Select @Id INT AS
SELECT Id, MonitorId, ReportDateTime, Status, Info, Percentage FROM MonitorHistory WHERE MonitorId = @Id ORDER BY Id;
GO
CREATE PROCEDURE Monitor_Report @code NVARCHAR(100), @status NVARCHAR(20), @info NVARCHAR(4000), @reportDate DATETIME, @nextReportDeadline DATETIME, @percentage DECIMAL(5,2) AS
UPDATE Monitor SET Status = @status, Info = @info, LastReported = @reportDate, NextReportDeadline = @nextReportDeadline, Percentage = @percentage WHERE Code = @code;
INSERT INTO MonitorHistory (MonitorId, ReportDateTime, Status, Info, Percentage) SELECT Id, @reportDate, @status, @info, @percentage FROM Monitor WHERE Code = @code;
SELECT CAST(CASE WHEN EXISTS (SELECT 1 FROM Monitor WHERE Code = @code) THEN 1 ELSE 0 END AS BIT) AS Result;
GO
CREATE PROCEDURE Monitor_SelectNewErrors AS
SELECT Id, Code, Title, Description, Status, Info, LastReported, NextReportDeadline, Percentage FROM Monitor
WHERE IsNotified = 0 AND (Status = 'Error' OR NextReportDeadline < GETDATE()) ORDER BY Id;
GO
CREATE PROCEDURE Monitor_SaveNewErrors @tvp IdList READONLY AS
UPDATE Monitor SET IsNotified = 1 WHERE Id IN (SELECT id FROM @tvp);
SELECT CAST(1 AS BIT) AS Result;
GO
CREATE PROCEDURE Monitor_ClearOldErrors AS
UPDATE Monitor SET IsNotified = 0 WHERE IsNotified = 1 AND Status <> 'Error' AND NextReportDeadline >= GETDATE();
SELECT CAST(1 AS BIT) AS Result;
GO
CREATE PROCEDURE Performance_Insert @monitorId INT, @resultLimit INT, @hourLimit INT, @info NVARCHAR(4000) AS
INSERT INTO Performance (MonitorId, ResultLimit, HourLimit, Info) VALUES (@monitorId, @resultLimit, @hourLimit, @info);
SELECT CAST(SCOPE_IDENTITY() AS INT) AS Id;
GO
CREATE PROCEDURE Performance_Update @id INT, @monitorId INT, @resultLimit INT, @hourLimit INT, @info NVARCHAR(4000) AS
UPDATE Performance SET MonitorId = @monitorId, ResultLimit = @resultLimit, HourLimit = @hourLimit, Info = @info WHERE Id = @id;
SELECT CAST(CASE WHEN EXISTS (SELECT 1 FROM Performance WHERE Id = @id) THEN 1 ELSE 0 END AS BIT) AS Result;
GO
CREATE PROCEDURE Performance_Delete @id INT AS
SELECT CAST(CASE WHEN EXISTS (SELECT 1 FROM Performance WHERE Id = @id) THEN 1 ELSE 0 END AS BIT) AS Result;
DELETE FROM Performance WHERE Id = @id;
GO
CREATE PROCEDURE Performance_Select @MonitorId INT AS
SELECT Id, MonitorId, ResultLimit, HourLimit, Info FROM Performance WHERE MonitorId = @MonitorId ORDER BY Id;
GO
CREATE PROCEDURE PerformanceResults_Select @Id INT AS
SELECT h.Id, h.PerformanceId, h.ResultValue, h.LogTime FROM PerformanceHistory h
JOIN Performance p ON p.Id = h.PerformanceId WHERE p.MonitorId = @Id ORDER BY h.Id;
GO
CREATE PROCEDURE Performance_Report @code NVARCHAR(100), @resultValue INT, @reportDate DATETIME AS
INSERT INTO PerformanceHistory (PerformanceId, ResultValue, LogTime)
SELECT p.Id, @resultValue, @reportDate FROM Performance p JOIN Monitor m ON m.Id = p.MonitorId WHERE m.Code = @code;
SELECT h.ResultValue, p.ResultLimit, p.HourLimit, p.Info FROM PerformanceHistory h
JOIN Performance p ON p.Id = h.PerformanceId JOIN Monitor m ON m.Id = p.MonitorId
WHERE m.Code = @code AND h.Id = (SELECT MAX(Id) FROM PerformanceHistory WHERE PerformanceId = p.Id);
GO
CREATE PROCEDURE Collector_Insert @MonitorId INT, @FetchingType NVARCHAR(20), @FetchingArgs NVARCHAR(4000), @intervall NVARCHAR(200), @NextFetch DATETIME, @NextReportDeadlineDelay NVARCHAR(200) AS
INSERT INTO Collector (MonitorId, FetchingType, FetchingArgs, intervall, NextFetch, NextReportDeadlineDelay)
VALUES (@MonitorId, @FetchingType, @FetchingArgs, @intervall, @NextFetch, @NextReportDeadlineDelay);
SELECT CAST(SCOPE_IDENTITY() AS INT) AS Id;
GO
CREATE PROCEDURE Collector_Select @MonitorId INT AS
SELECT Id, FetchingType, FetchingArgs, intervall, NextFetch, NextReportDeadlineDelay, FailedCount, LastKeyValue
FROM Collector WHERE MonitorId = @MonitorId ORDER BY Id;
GO
CREATE PROCEDURE Collector_SelectForCollect @NextFetch DATETIME AS
SELECT c.Id, c.FetchingType, c.FetchingArgs, c.intervall, c.NextFetch, c.NextReportDeadlineDelay, c.FailedCount, c.LastKeyValue,
    m.Code AS MonitorCode, m.Status AS LastStatus
FROM Collector c JOIN Monitor m ON m.Id = c.MonitorId WHERE c.NextFetch <= @NextFetch ORDER BY c.Id;
GO
CREATE PROCEDURE Collector_Update @id INT, @FetchingType NVARCHAR(20), @FetchingArgs NVARCHAR(4000), @intervall NVARCHAR(200), @NextFetch DATETIME, @NextReportDeadlineDelay NVARCHAR(200), @FailedCount INT, @LastKeyValue NVARCHAR(4000) AS
UPDATE Collector SET FetchingType = @FetchingType, FetchingArgs = @FetchingArgs, intervall = @intervall, NextFetch = @NextFetch,
    NextReportDeadlineDelay = @NextReportDeadlineDelay, FailedCount = @FailedCount, LastKeyValue = @LastKeyValue WHERE Id = @id;
SELECT CAST(CASE WHEN EXISTS (SELECT 1 FROM Collector WHERE Id = @id) THEN 1 ELSE 0 END AS BIT) AS Result;
GO
CREATE PROCEDURE Collector_Delete @id INT AS
SELECT CAST(CASE WHEN EXISTS (SELECT 1 FROM Collector WHERE Id = @id) THEN 1 ELSE 0 END AS BIT) AS Result;
DELETE FROM Collector WHERE Id = @id;
GO
CREATE PROCEDURE Notification_Insert @status NVARCHAR(20), @info NVARCHAR(4000), @notificationDateTime DATETIME AS
INSERT INTO Notification (Status, Info, NotificationDateTime) VALUES (@status, @info, @notificationDateTime);
SELECT CAST(SCOPE_IDENTITY() AS INT) AS Id;
GO
CREATE PROCEDURE Notification_GetStatus AS
SELECT (SELECT MAX(NotificationDateTime) FROM Notification) AS LastCheck,
    (SELECT MAX(NotificationDateTime) FROM Notification WHERE Status = 'Reported') AS LastNotification,
    CAST(CASE WHEN (SELECT Status FROM Notification WHERE Id = (SELECT MAX(Id) FROM Notification)) = 'Error' THEN 1 ELSE 0 END AS BIT) AS IsLastError;
GO
