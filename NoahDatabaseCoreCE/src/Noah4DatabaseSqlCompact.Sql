CREATE TABLE Users (UserID int IDENTITY(1,1) PRIMARY KEY, Initials nvarchar(10) NULL, Name nvarchar(255) NULL)
GO
CREATE TABLE UserSetups (UserID int NOT NULL, ModuleID int NOT NULL, Data image NULL)
GO
CREATE TABLE Patients (PatientID int IDENTITY(1,1) PRIMARY KEY, PatientNo nvarchar(50) NULL,
  FirstName nvarchar(255) NULL, LastName nvarchar(255) NULL, DateOfBirth datetime NULL)
GO
CREATE TABLE Sessions (SessionID int IDENTITY(1,1) PRIMARY KEY, PatientID int NOT NULL, SessionDate datetime NULL)
GO
CREATE TABLE Actions (ActionID int IDENTITY(1,1) PRIMARY KEY, SessionID int NOT NULL, UserID int NOT NULL,
  ModuleID int NOT NULL, DataTypeCode smallint NOT NULL, DataFmtCodeStd smallint NOT NULL,
  DataFmtCodePriv smallint NOT NULL, CreateDate datetime NULL, Description ntext NULL,
  PublicData image NULL, PrivateData image NULL)
GO
CREATE TABLE ActionReferences (ActionID int NOT NULL, Reference int NOT NULL)
GO
CREATE TABLE ClientSetups (PatientID int NOT NULL, ModuleID int NOT NULL, Data image NULL)
GO
CREATE TABLE UnboundActions (UnboundActionID int IDENTITY(1,1) PRIMARY KEY, UserID int NOT NULL,
  ModuleID int NOT NULL, DataTypeCode smallint NOT NULL, DataFmtCodeStd smallint NOT NULL,
  DataFmtCodePriv smallint NOT NULL, CreateDate datetime NULL, Description ntext NULL,
  PublicData image NULL, PrivateData image NULL)
GO
CREATE TABLE UnboundActionReferences (UnboundActionID int NOT NULL, Reference int NOT NULL)
GO
CREATE TABLE eTonaPreferences (UserID int NOT NULL, KeyExt int NOT NULL, Data image NULL)
GO
CREATE TABLE PatientNumbering (AutoNumbering bit NOT NULL)
GO
CREATE TABLE MigrationData (SourceDatabase nvarchar(260) NULL, DatabaseVersion nvarchar(10) NULL,
  MigrationDate datetime NOT NULL)
