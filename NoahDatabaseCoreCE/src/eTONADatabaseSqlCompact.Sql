// Schema of eTONA.sdf: the tables and columns that eTonaNoah4SqlServerCompactWriter inserts.
// Statements are separated by lines that read GO; lines starting with // are left out.
CREATE TABLE Trans (ID int IDENTITY(1,1) PRIMARY KEY, ActionID int NOT NULL, State int NOT NULL,
  Status int NOT NULL, ManufacturerName nvarchar(255) NULL, ClientID int NOT NULL, Orphan bit NOT NULL,
  ClientFirstName nvarchar(255) NULL, ClientLastName nvarchar(255) NULL, UserType int NOT NULL,
  NoahUserName nvarchar(255) NULL, OrderType int NOT NULL, DataFile nvarchar(260) NULL,
  RecipientAdr image NULL, UpdatesAdr image NULL, ClosedDate datetime NULL, CreatedByModuleID int NOT NULL,
  LastReceivedUpdate datetime NULL, OrderItemDetailsID int NOT NULL)
GO
CREATE TABLE TransItem (ID int IDENTITY(1,1) PRIMARY KEY, ActionID int NOT NULL, TransactionID int NOT NULL,
  CurrentStatus int NOT NULL, ItemType int NOT NULL, FileName nvarchar(260) NULL, FilePath nvarchar(260) NULL,
  DataFile nvarchar(260) NULL, LastReceivedUpdate datetime NULL, OrderItemDetailsID int NOT NULL)
GO
CREATE TABLE StatusUpdate (ID int IDENTITY(1,1) PRIMARY KEY, ActionID int NOT NULL, ItemID int NOT NULL,
  Status int NOT NULL, HighImportance bit NOT NULL, WaitingTransmit bit NOT NULL, Message ntext NULL,
  Acknowledged bit NOT NULL)
GO
CREATE TABLE Notification (ID int IDENTITY(1,1) PRIMARY KEY, DBGuid uniqueidentifier NOT NULL,
  UserID int NOT NULL, ActionID int NOT NULL, NotifType int NOT NULL)
GO
CREATE TABLE Account (ID int IDENTITY(1,1) PRIMARY KEY, WEBID uniqueidentifier NOT NULL,
  ManufacturerID int NOT NULL, Data image NULL)
GO
CREATE TABLE TransmitFailure (ID int IDENTITY(1,1) PRIMARY KEY, TransactionID int NOT NULL,
  RecordID int NOT NULL, FailureType int NOT NULL, FailureCode int NOT NULL, FailureCounts int NOT NULL,
  FirstFailure datetime NULL, LastFailure datetime NULL, Closed bit NOT NULL,
  ManufacturerName nvarchar(255) NULL, ClientFirstName nvarchar(255) NULL, ClientLastName nvarchar(255) NULL,
  ReattempUntil datetime NULL, Details ntext NULL, Notify bit NOT NULL)
GO
CREATE TABLE Addresses (ID int IDENTITY(1,1) PRIMARY KEY, AddressBlob image NULL)
GO
CREATE TABLE OrderItemDetails (ID int IDENTITY(1,1) PRIMARY KEY, ShippingService nvarchar(255) NULL,
  TrackingNumber nvarchar(255) NULL, URL nvarchar(1024) NULL)
GO
CREATE TABLE Action (ID int IDENTITY(1,1) PRIMARY KEY, DBGuid uniqueidentifier NOT NULL, ClientID int NOT NULL,
  Orphan bit NOT NULL, Updated bit NOT NULL, ActionID int NOT NULL, SessionID int NOT NULL,
  CreateDate datetime NULL, LastModifiedDate datetime NULL, DevTypeCode smallint NOT NULL,
  DataTypeCode smallint NOT NULL, DataFmtCodeStd smallint NOT NULL, DataFmtCodePriv smallint NOT NULL,
  Description ntext NULL, PublicData image NULL, PrivateData image NULL, Removed bit NOT NULL,
  ActionGroup datetime NULL)
GO
CREATE TABLE ActionReferences (ActionID int NOT NULL, Reference int NOT NULL)
GO
CREATE TABLE UserPreferences (ID int IDENTITY(1,1) PRIMARY KEY, DBGuid uniqueidentifier NOT NULL,
  UserID int NOT NULL, KeyExt int NOT NULL, Data image NULL)
