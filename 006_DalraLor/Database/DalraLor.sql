-- Schema of the meter-verification store DalraLor.db (<CommonAppData>\...\Database\DalraLor.db),
-- as the installer creates it; the start or test step applies it where the file is missing
-- (e.g. sqlite3 DalraLor.db < DalraLor.sql). Tables and columns are those the 006 entity classes
-- map (MVReport.cs, MVData.cs, MVDeviceInfo.cs, MVTestInfo.cs, MVSchedulerHistory.cs), including
-- the ones 007's v2.0 upgrade adds (ReasonCode, Location, AppService, NextScheduledTime,
-- ReportFormat, with the upgrade's types). The DatabaseVersion row MajorVersion 2 records that
-- upgrade as done, so 007 finds nothing to alter. Tables without their own rowid alias keep
-- SQLite's implicit rowid: MVReport maps it as ROWID and orders "latest" by it.

CREATE TABLE MVReport (
    ID                 nvarchar(100) NOT NULL PRIMARY KEY,
    CPHartUniqueID     nvarchar(50),
    DateTime           datetime,
    IsOffline          bit,
    Result             bit,
    RunNumber          INTEGER,
    SensorSerialNumber nvarchar(50),
    SourceType         integer,
    AMSTag             nvarchar(100),
    TaskGroupName      nvarchar(100),
    NextScheduledTime  datetime,
    ReportFormat       INTEGER
);

CREATE TABLE MVData (
    ID       integer PRIMARY KEY AUTOINCREMENT,
    ReportID nvarchar(100) NOT NULL,
    Name     nvarchar(50) NOT NULL,
    Value    nvarchar(50)
);

CREATE INDEX IX_MVData_ReportID_Name ON MVData (ReportID, Name);

CREATE TABLE MVDeviceInfo (
    ReportID                nvarchar(100) NOT NULL PRIMARY KEY,
    SensorModel             nvarchar(50),
    Tag                     char(10),
    LongTag                 char(32),
    TransmitterModel        char(20) NOT NULL,
    TransmitterSerialNumber char(20),
    TransmitterRevision     INTEGER,
    Manufacturer            nvarchar(100),
    Protocol                nvarchar(100)
);

CREATE TABLE MVTestInfo (
    ReportID        nvarchar(100) NOT NULL PRIMARY KEY,
    Company         char(20),
    InstrumentOwner char(20),
    Telephone       char(20),
    TestedBy        char(20),
    TestName        char(20),
    Note            nvarchar(50),
    MVDeviceOutput  INTEGER,
    Location        nvarchar(50),
    AppService      nvarchar(50)
);

CREATE TABLE MVSchedulerHistory (
    ID             integer PRIMARY KEY AUTOINCREMENT,
    TaskID         nvarchar(100) NOT NULL,
    AMSTag         nvarchar(100),
    TaskGroupName  nvarchar(100),
    TaskStatusCode INTEGER,
    TaskRunTime    datetime,
    ReasonCode     INTEGER
);

CREATE TABLE DatabaseVersion (
    ID           integer PRIMARY KEY AUTOINCREMENT,
    MajorVersion INTEGER,
    MinorVersion INTEGER,
    Description  nvarchar(100)
);

INSERT INTO DatabaseVersion (MajorVersion, MinorVersion, Description) VALUES (2, 0, 'Application Version 3.2 Release');
