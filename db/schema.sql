-- Databases, tables and stored procedures that the API reads; safe to load again.
CREATE DATABASE IF NOT EXISTS SEC;
CREATE DATABASE IF NOT EXISTS MMS;
CREATE DATABASE IF NOT EXISTS FORMS;

CREATE TABLE IF NOT EXISTS SEC.Users (
    UserId INT AUTO_INCREMENT PRIMARY KEY,
    UserName VARCHAR(100) NOT NULL,
    FirstName VARCHAR(100)
);

CREATE TABLE IF NOT EXISTS MMS.Assets (
    AssetId INT AUTO_INCREMENT PRIMARY KEY,
    ParentAssetId INT NULL,
    AssetName VARCHAR(100) NOT NULL
);

CREATE TABLE IF NOT EXISTS MMS.WorkOrders (
    WorkOrderId INT AUTO_INCREMENT PRIMARY KEY,
    WorkOrderName VARCHAR(50) NOT NULL,
    Title VARCHAR(200),
    AssetId INT,
    TypeCode VARCHAR(10),
    CraftName VARCHAR(100),
    DownHours DECIMAL(10,2),
    DownDayCode CHAR(1),
    WorkOrderStatusCode CHAR(1) NOT NULL DEFAULT 'O',
    PlannedHours DECIMAL(10,2),
    NumberOfWorkers INT,
    OpenedBy VARCHAR(100),
    OpenTimestamp DATETIME,
    CloseTimestamp DATETIME NULL,
    ClosedBy VARCHAR(100),
    Comments TEXT
);

CREATE TABLE IF NOT EXISTS FORMS.Forms (
    FormId INT AUTO_INCREMENT PRIMARY KEY,
    FormName VARCHAR(100) NOT NULL,
    LayoutCode CHAR(1) NOT NULL,
    LayoutParameters VARCHAR(200)
);

CREATE TABLE IF NOT EXISTS FORMS.FormOptions (
    FormOptionId INT AUTO_INCREMENT PRIMARY KEY,
    FormId INT NOT NULL,
    SortOrder INT NOT NULL,
    OptionText VARCHAR(100) NOT NULL
);

CREATE TABLE IF NOT EXISTS FORMS.FormSections (
    SectionId INT AUTO_INCREMENT PRIMARY KEY,
    FormId INT NOT NULL,
    SortOrder INT NOT NULL,
    SectionName VARCHAR(100) NOT NULL,
    SectionTitle VARCHAR(200)
);

CREATE TABLE IF NOT EXISTS FORMS.FormQuestions (
    QuestionId INT AUTO_INCREMENT PRIMARY KEY,
    SectionId INT NOT NULL,
    SortOrder INT NOT NULL,
    QuestionText VARCHAR(500) NOT NULL
);

CREATE TABLE IF NOT EXISTS FORMS.FormInstances (
    FormInstanceId INT AUTO_INCREMENT PRIMARY KEY,
    FormId INT NOT NULL,
    AssetId INT,
    ProductionDate DATE,
    Shift VARCHAR(10),
    Crew VARCHAR(10),
    Comments TEXT
);

-- The marks are INT, not TINYINT(1), which the client would read as a bool.
CREATE TABLE IF NOT EXISTS FORMS.FormAnswers (
    FormInstanceId INT NOT NULL,
    QuestionId INT NOT NULL,
    Acceptable INT NOT NULL DEFAULT 0,
    Defective INT NOT NULL DEFAULT 0,
    NA INT NOT NULL DEFAULT 0,
    Comments VARCHAR(500),
    PRIMARY KEY (FormInstanceId, QuestionId)
);

CREATE OR REPLACE PROCEDURE SEC.GetUsers()
    SELECT u.UserName, u.FirstName FROM SEC.Users u ORDER BY u.UserName;

-- WorkOrderIds is a comma-separated list of ids; rows come back in its order.
CREATE OR REPLACE PROCEDURE MMS.GetWorkOrdersForPdf(IN WorkOrderIds TEXT)
    SELECT w.WorkOrderName, w.Title, a.AssetName, w.TypeCode, w.CraftName, w.DownHours, w.DownDayCode,
           w.WorkOrderStatusCode, w.PlannedHours, w.NumberOfWorkers, w.OpenedBy,
           DATE_FORMAT(w.OpenTimestamp, '%m/%d/%Y %H:%i') AS OpenTimestamp,
           DATE_FORMAT(w.CloseTimestamp, '%m/%d/%Y %H:%i') AS CloseTimestamp,
           w.ClosedBy, w.Comments
    FROM MMS.WorkOrders w
    LEFT JOIN MMS.Assets a ON a.AssetId = w.AssetId
    WHERE FIND_IN_SET(w.WorkOrderId, REPLACE(WorkOrderIds, ' ', '')) > 0
    ORDER BY FIND_IN_SET(w.WorkOrderId, REPLACE(WorkOrderIds, ' ', ''));

-- The asset names from the root of the asset tree down to AssetId, joined by '/'.
CREATE OR REPLACE PROCEDURE MMS.GetAssetPath(IN AssetId INT)
    WITH RECURSIVE AssetPath AS (
        SELECT a.AssetId, a.ParentAssetId, a.AssetName, 0 AS Depth FROM MMS.Assets a WHERE a.AssetId = AssetId
        UNION ALL
        SELECT a.AssetId, a.ParentAssetId, a.AssetName, p.Depth + 1
        FROM MMS.Assets a JOIN AssetPath p ON a.AssetId = p.ParentAssetId
    )
    SELECT GROUP_CONCAT(p.AssetName ORDER BY p.Depth DESC SEPARATOR '/') AS FullPath FROM AssetPath p;

-- First result set: one row per question of the instance's form; second: the form's answer options.
DELIMITER //
CREATE OR REPLACE PROCEDURE FORMS.GetFormInstanceToPdf(IN FormInstanceId INT)
BEGIN
    SELECT q.QuestionText, DATE_FORMAT(i.ProductionDate, '%m/%d/%Y') AS ProductionDate, i.Shift, i.Crew,
           s.SectionName, a.AssetName, s.SectionTitle, f.LayoutParameters,
           COALESCE(ans.Acceptable, 0) AS Acceptable, COALESCE(ans.Defective, 0) AS Defective,
           COALESCE(ans.NA, 0) AS NA, f.LayoutCode, ans.Comments, i.Comments AS FormInstanceComments
    FROM FORMS.FormInstances i
    JOIN FORMS.Forms f ON f.FormId = i.FormId
    JOIN FORMS.FormSections s ON s.FormId = f.FormId
    JOIN FORMS.FormQuestions q ON q.SectionId = s.SectionId
    LEFT JOIN FORMS.FormAnswers ans ON ans.FormInstanceId = i.FormInstanceId AND ans.QuestionId = q.QuestionId
    LEFT JOIN MMS.Assets a ON a.AssetId = i.AssetId
    WHERE i.FormInstanceId = FormInstanceId
    ORDER BY s.SortOrder, q.SortOrder;

    SELECT o.OptionText
    FROM FORMS.FormOptions o JOIN FORMS.FormInstances i ON i.FormId = o.FormId
    WHERE i.FormInstanceId = FormInstanceId
    ORDER BY o.SortOrder;
END //
DELIMITER ;

CREATE USER IF NOT EXISTS 'mes_api'@'localhost' IDENTIFIED BY 'mes_api';
GRANT SELECT, INSERT, UPDATE, DELETE, EXECUTE ON SEC.* TO 'mes_api'@'localhost';
GRANT SELECT, INSERT, UPDATE, DELETE, EXECUTE ON MMS.* TO 'mes_api'@'localhost';
GRANT SELECT, INSERT, UPDATE, DELETE, EXECUTE ON FORMS.* TO 'mes_api'@'localhost';
