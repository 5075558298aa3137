-- The database objects of the DATIM exchange database that JalvaLin (004) calls and that no context
-- maps: the tables, table types and procedures that store the non-CQI and PMTCT/EID records, and
-- the table and procedure that store the ETL payloads. Run this script once on the DATIMExchange
-- database, after JalvaLin's first start has created that database.
--
-- The columns of a table type are in the order in which JalvaLin builds its DataTable (the
-- record's mapped properties in declaration order, without Id, FacilityInfo and Period): the
-- values travel without column names. Each Insert procedure returns the number of rows it
-- inserted, which JalvaLin compares with the number of rows it sent. FacilityId and PeriodId are
-- the ids of this database's Facilities and Periods.

-- NonCQIData records.
CREATE TABLE dbo.NonCQIDatas
(
    Id INT IDENTITY(1,1) NOT NULL,
    ClientsInTelbezoAndPmd INT NULL,
    ClientsInTelbezoOrPmd INT NULL,
    ClientsInPmdOnly INT NULL,
    ClientsInTelbezoOnly INT NULL,
    CareCurr INT NULL,
    TBScreened INT NULL,
    ScreenedTBNegative INT NULL,
    PresumptiveTB INT NULL,
    InitiatedIPT INT NULL,
    TestedTB INT NULL,
    EverCompletedTPT INT NULL,
    TBPositive INT NULL,
    InitiatedTBTreatment INT NULL,
    FacilityId INT NULL,
    PeriodId INT NULL,
    LatestData BIT NULL,
    Agency NVARCHAR(250) NULL,
    Partner NVARCHAR(250) NULL,
    Tier INT NULL,
    Region NVARCHAR(250) NULL,
    Council NVARCHAR(250) NULL,
    Facility NVARCHAR(250) NULL,
    HFR_Code NVARCHAR(50) NULL,
    DATIM_Uid NVARCHAR(50) NULL,
    TELBEZOAnalyticsVersion NVARCHAR(50) NULL,
    TELBEZO2Version NVARCHAR(50) NULL,
    DateGenerated DATETIME NULL,
    DateReceived DATETIME NULL,
    PeriodStartDate DATETIME NOT NULL,
    PeriodEndDate DATETIME NOT NULL,
    CONSTRAINT [PK_dbo.NonCQIDatas] PRIMARY KEY (Id)
);
GO

CREATE TYPE dbo.xTypeNonCQIDatas AS TABLE
(
    ClientsInTelbezoAndPmd INT NULL,
    ClientsInTelbezoOrPmd INT NULL,
    ClientsInPmdOnly INT NULL,
    ClientsInTelbezoOnly INT NULL,
    CareCurr INT NULL,
    TBScreened INT NULL,
    ScreenedTBNegative INT NULL,
    PresumptiveTB INT NULL,
    InitiatedIPT INT NULL,
    TestedTB INT NULL,
    EverCompletedTPT INT NULL,
    TBPositive INT NULL,
    InitiatedTBTreatment INT NULL,
    FacilityId INT NULL,
    PeriodId INT NULL,
    LatestData BIT NULL,
    Agency NVARCHAR(250) NULL,
    Partner NVARCHAR(250) NULL,
    Tier INT NULL,
    Region NVARCHAR(250) NULL,
    Council NVARCHAR(250) NULL,
    Facility NVARCHAR(250) NULL,
    HFR_Code NVARCHAR(50) NULL,
    DATIM_Uid NVARCHAR(50) NULL,
    TELBEZOAnalyticsVersion NVARCHAR(50) NULL,
    TELBEZO2Version NVARCHAR(50) NULL,
    DateGenerated DATETIME NULL,
    DateReceived DATETIME NULL,
    PeriodStartDate DATETIME NOT NULL,
    PeriodEndDate DATETIME NOT NULL
);
GO

CREATE PROCEDURE dbo.InsertNonCQIDatas
    @xTypeNonCQIDatas dbo.xTypeNonCQIDatas READONLY
AS
BEGIN
    SET NOCOUNT ON;

    INSERT INTO dbo.NonCQIDatas
    (
        ClientsInTelbezoAndPmd, ClientsInTelbezoOrPmd, ClientsInPmdOnly, ClientsInTelbezoOnly,
        CareCurr, TBScreened, ScreenedTBNegative, PresumptiveTB, InitiatedIPT, TestedTB,
        EverCompletedTPT, TBPositive, InitiatedTBTreatment, FacilityId, PeriodId, LatestData,
        Agency, Partner, Tier, Region, Council, Facility, HFR_Code, DATIM_Uid,
        TELBEZOAnalyticsVersion, TELBEZO2Version, DateGenerated, DateReceived, PeriodStartDate,
        PeriodEndDate
    )
    SELECT
        ClientsInTelbezoAndPmd, ClientsInTelbezoOrPmd, ClientsInPmdOnly, ClientsInTelbezoOnly,
        CareCurr, TBScreened, ScreenedTBNegative, PresumptiveTB, InitiatedIPT, TestedTB,
        EverCompletedTPT, TBPositive, InitiatedTBTreatment, FacilityId, PeriodId, LatestData,
        Agency, Partner, Tier, Region, Council, Facility, HFR_Code, DATIM_Uid,
        TELBEZOAnalyticsVersion, TELBEZO2Version, DateGenerated, DateReceived, PeriodStartDate,
        PeriodEndDate
    FROM @xTypeNonCQIDatas;

    RETURN @@ROWCOUNT;
END
GO

-- FinalOutcomesHEI24MonthsAfterBirth records.
CREATE TABLE dbo.FinalOutcomesHEI24MonthsAfterBirths
(
    Id INT IDENTITY(1,1) NOT NULL,
    Reached24MonthsOfAge INT NOT NULL,
    DocumentedFO INT NOT NULL,
    UndocumentedFO INT NOT NULL,
    DocumentedFO_Pos INT NOT NULL,
    DocumentedFO_Neg INT NOT NULL,
    DocumentedFO_Die INT NOT NULL,
    UndocumentedFO_LTF INT NOT NULL,
    UndocumentedFO_Unknown_Stat INT NOT NULL,
    DocumentedFO_POS_OnART INT NOT NULL,
    DocumentedFO_POS_NotOnART INT NOT NULL,
    FacilityId INT NULL,
    PeriodId INT NULL,
    LatestData BIT NULL,
    Agency NVARCHAR(250) NULL,
    Partner NVARCHAR(250) NULL,
    Tier INT NULL,
    Region NVARCHAR(250) NULL,
    Council NVARCHAR(250) NULL,
    Facility NVARCHAR(250) NULL,
    HFR_Code NVARCHAR(50) NULL,
    DATIM_Uid NVARCHAR(50) NULL,
    TELBEZOAnalyticsVersion NVARCHAR(50) NULL,
    TELBEZO2Version NVARCHAR(50) NULL,
    DateGenerated DATETIME NULL,
    DateReceived DATETIME NULL,
    PeriodStartDate DATETIME NOT NULL,
    PeriodEndDate DATETIME NOT NULL,
    CONSTRAINT [PK_dbo.FinalOutcomesHEI24MonthsAfterBirths] PRIMARY KEY (Id)
);
GO

CREATE TYPE dbo.xTypeFinalOutcomesHEI24MonthsAfterBirths AS TABLE
(
    Reached24MonthsOfAge INT NOT NULL,
    DocumentedFO INT NOT NULL,
    UndocumentedFO INT NOT NULL,
    DocumentedFO_Pos INT NOT NULL,
    DocumentedFO_Neg INT NOT NULL,
    DocumentedFO_Die INT NOT NULL,
    UndocumentedFO_LTF INT NOT NULL,
    UndocumentedFO_Unknown_Stat INT NOT NULL,
    DocumentedFO_POS_OnART INT NOT NULL,
    DocumentedFO_POS_NotOnART INT NOT NULL,
    FacilityId INT NULL,
    PeriodId INT NULL,
    LatestData BIT NULL,
    Agency NVARCHAR(250) NULL,
    Partner NVARCHAR(250) NULL,
    Tier INT NULL,
    Region NVARCHAR(250) NULL,
    Council NVARCHAR(250) NULL,
    Facility NVARCHAR(250) NULL,
    HFR_Code NVARCHAR(50) NULL,
    DATIM_Uid NVARCHAR(50) NULL,
    TELBEZOAnalyticsVersion NVARCHAR(50) NULL,
    TELBEZO2Version NVARCHAR(50) NULL,
    DateGenerated DATETIME NULL,
    DateReceived DATETIME NULL,
    PeriodStartDate DATETIME NOT NULL,
    PeriodEndDate DATETIME NOT NULL
);
GO

CREATE PROCEDURE dbo.InsertFinalOutcomesHEI24MonthsAfterBirths
    @xTypeFinalOutcomesHEI24MonthsAfterBirths dbo.xTypeFinalOutcomesHEI24MonthsAfterBirths READONLY
AS
BEGIN
    SET NOCOUNT ON;

    INSERT INTO dbo.FinalOutcomesHEI24MonthsAfterBirths
    (
        Reached24MonthsOfAge, DocumentedFO, UndocumentedFO, DocumentedFO_Pos, DocumentedFO_Neg,
        DocumentedFO_Die, UndocumentedFO_LTF, UndocumentedFO_Unknown_Stat, DocumentedFO_POS_OnART,
        DocumentedFO_POS_NotOnART, FacilityId, PeriodId, LatestData, Agency, Partner, Tier, Region,
        Council, Facility, HFR_Code, DATIM_Uid, TELBEZOAnalyticsVersion, TELBEZO2Version,
        DateGenerated, DateReceived, PeriodStartDate, PeriodEndDate
    )
    SELECT
        Reached24MonthsOfAge, DocumentedFO, UndocumentedFO, DocumentedFO_Pos, DocumentedFO_Neg,
        DocumentedFO_Die, UndocumentedFO_LTF, UndocumentedFO_Unknown_Stat, DocumentedFO_POS_OnART,
        DocumentedFO_POS_NotOnART, FacilityId, PeriodId, LatestData, Agency, Partner, Tier, Region,
        Council, Facility, HFR_Code, DATIM_Uid, TELBEZOAnalyticsVersion, TELBEZO2Version,
        DateGenerated, DateReceived, PeriodStartDate, PeriodEndDate
    FROM @xTypeFinalOutcomesHEI24MonthsAfterBirths;

    RETURN @@ROWCOUNT;
END
GO

-- WomenDeliveredToHEIRegistration records.
CREATE TABLE dbo.WomenDeliveredToHEIRegistrations
(
    Id INT IDENTITY(1,1) NOT NULL,
    HIVPosWomenDelivered INT NOT NULL,
    HEIRegistered INT NOT NULL,
    NotRegistered INT NOT NULL,
    RegisteredLessThanOrExactly2MonthsOfAge INT NOT NULL,
    RegisteredGreaterThan2MonthsOfAge INT NOT NULL,
    NotRegistered_LTF INT NOT NULL,
    NotRegistered_Other INT NOT NULL,
    RegisteredLessThan7DaysOfAge INT NOT NULL,
    Registered7DaysTo2MonthsOfAge INT NOT NULL,
    FacilityId INT NULL,
    PeriodId INT NULL,
    LatestData BIT NULL,
    Agency NVARCHAR(250) NULL,
    Partner NVARCHAR(250) NULL,
    Tier INT NULL,
    Region NVARCHAR(250) NULL,
    Council NVARCHAR(250) NULL,
    Facility NVARCHAR(250) NULL,
    HFR_Code NVARCHAR(50) NULL,
    DATIM_Uid NVARCHAR(50) NULL,
    TELBEZOAnalyticsVersion NVARCHAR(50) NULL,
    TELBEZO2Version NVARCHAR(50) NULL,
    DateGenerated DATETIME NULL,
    DateReceived DATETIME NULL,
    PeriodStartDate DATETIME NOT NULL,
    PeriodEndDate DATETIME NOT NULL,
    CONSTRAINT [PK_dbo.WomenDeliveredToHEIRegistrations] PRIMARY KEY (Id)
);
GO

CREATE TYPE dbo.xTypeWomenDeliveredToHEIRegistrations AS TABLE
(
    HIVPosWomenDelivered INT NOT NULL,
    HEIRegistered INT NOT NULL,
    NotRegistered INT NOT NULL,
    RegisteredLessThanOrExactly2MonthsOfAge INT NOT NULL,
    RegisteredGreaterThan2MonthsOfAge INT NOT NULL,
    NotRegistered_LTF INT NOT NULL,
    NotRegistered_Other INT NOT NULL,
    RegisteredLessThan7DaysOfAge INT NOT NULL,
    Registered7DaysTo2MonthsOfAge INT NOT NULL,
    FacilityId INT NULL,
    PeriodId INT NULL,
    LatestData BIT NULL,
    Agency NVARCHAR(250) NULL,
    Partner NVARCHAR(250) NULL,
    Tier INT NULL,
    Region NVARCHAR(250) NULL,
    Council NVARCHAR(250) NULL,
    Facility NVARCHAR(250) NULL,
    HFR_Code NVARCHAR(50) NULL,
    DATIM_Uid NVARCHAR(50) NULL,
    TELBEZOAnalyticsVersion NVARCHAR(50) NULL,
    TELBEZO2Version NVARCHAR(50) NULL,
    DateGenerated DATETIME NULL,
    DateReceived DATETIME NULL,
    PeriodStartDate DATETIME NOT NULL,
    PeriodEndDate DATETIME NOT NULL
);
GO

CREATE PROCEDURE dbo.InsertWomenDeliveredToHEIRegistrations
    @xTypeWomenDeliveredToHEIRegistrations dbo.xTypeWomenDeliveredToHEIRegistrations READONLY
AS
BEGIN
    SET NOCOUNT ON;

    INSERT INTO dbo.WomenDeliveredToHEIRegistrations
    (
        HIVPosWomenDelivered, HEIRegistered, NotRegistered, RegisteredLessThanOrExactly2MonthsOfAge,
        RegisteredGreaterThan2MonthsOfAge, NotRegistered_LTF, NotRegistered_Other,
        RegisteredLessThan7DaysOfAge, Registered7DaysTo2MonthsOfAge, FacilityId, PeriodId,
        LatestData, Agency, Partner, Tier, Region, Council, Facility, HFR_Code, DATIM_Uid,
        TELBEZOAnalyticsVersion, TELBEZO2Version, DateGenerated, DateReceived, PeriodStartDate,
        PeriodEndDate
    )
    SELECT
        HIVPosWomenDelivered, HEIRegistered, NotRegistered, RegisteredLessThanOrExactly2MonthsOfAge,
        RegisteredGreaterThan2MonthsOfAge, NotRegistered_LTF, NotRegistered_Other,
        RegisteredLessThan7DaysOfAge, Registered7DaysTo2MonthsOfAge, FacilityId, PeriodId,
        LatestData, Agency, Partner, Tier, Region, Council, Facility, HFR_Code, DATIM_Uid,
        TELBEZOAnalyticsVersion, TELBEZO2Version, DateGenerated, DateReceived, PeriodStartDate,
        PeriodEndDate
    FROM @xTypeWomenDeliveredToHEIRegistrations;

    RETURN @@ROWCOUNT;
END
GO

-- DBSCollection12Month records.
CREATE TABLE dbo.DBSCollection12Months
(
    Id INT IDENTITY(1,1) NOT NULL,
    HEIReached12Months INT NOT NULL,
    CollectedLessThanOrExactly2MonthsOfAge INT NOT NULL,
    Collected2To12MonthsOfAge INT NOT NULL,
    NotCollected INT NOT NULL,
    DiedPriorToCollection INT NOT NULL,
    FacilityId INT NULL,
    PeriodId INT NULL,
    LatestData BIT NULL,
    Agency NVARCHAR(250) NULL,
    Partner NVARCHAR(250) NULL,
    Tier INT NULL,
    Region NVARCHAR(250) NULL,
    Council NVARCHAR(250) NULL,
    Facility NVARCHAR(250) NULL,
    HFR_Code NVARCHAR(50) NULL,
    DATIM_Uid NVARCHAR(50) NULL,
    TELBEZOAnalyticsVersion NVARCHAR(50) NULL,
    TELBEZO2Version NVARCHAR(50) NULL,
    DateGenerated DATETIME NULL,
    DateReceived DATETIME NULL,
    PeriodStartDate DATETIME NOT NULL,
    PeriodEndDate DATETIME NOT NULL,
    CONSTRAINT [PK_dbo.DBSCollection12Months] PRIMARY KEY (Id)
);
GO

CREATE TYPE dbo.xTypeDBSCollection12Months AS TABLE
(
    HEIReached12Months INT NOT NULL,
    CollectedLessThanOrExactly2MonthsOfAge INT NOT NULL,
    Collected2To12MonthsOfAge INT NOT NULL,
    NotCollected INT NOT NULL,
    DiedPriorToCollection INT NOT NULL,
    FacilityId INT NULL,
    PeriodId INT NULL,
    LatestData BIT NULL,
    Agency NVARCHAR(250) NULL,
    Partner NVARCHAR(250) NULL,
    Tier INT NULL,
    Region NVARCHAR(250) NULL,
    Council NVARCHAR(250) NULL,
    Facility NVARCHAR(250) NULL,
    HFR_Code NVARCHAR(50) NULL,
    DATIM_Uid NVARCHAR(50) NULL,
    TELBEZOAnalyticsVersion NVARCHAR(50) NULL,
    TELBEZO2Version NVARCHAR(50) NULL,
    DateGenerated DATETIME NULL,
    DateReceived DATETIME NULL,
    PeriodStartDate DATETIME NOT NULL,
    PeriodEndDate DATETIME NOT NULL
);
GO

CREATE PROCEDURE dbo.InsertDBSCollection12Months
    @xTypeDBSCollection12Months dbo.xTypeDBSCollection12Months READONLY
AS
BEGIN
    SET NOCOUNT ON;

    INSERT INTO dbo.DBSCollection12Months
    (
        HEIReached12Months, CollectedLessThanOrExactly2MonthsOfAge, Collected2To12MonthsOfAge,
        NotCollected, DiedPriorToCollection, FacilityId, PeriodId, LatestData, Agency, Partner,
        Tier, Region, Council, Facility, HFR_Code, DATIM_Uid, TELBEZOAnalyticsVersion,
        TELBEZO2Version, DateGenerated, DateReceived, PeriodStartDate, PeriodEndDate
    )
    SELECT
        HEIReached12Months, CollectedLessThanOrExactly2MonthsOfAge, Collected2To12MonthsOfAge,
        NotCollected, DiedPriorToCollection, FacilityId, PeriodId, LatestData, Agency, Partner,
        Tier, Region, Council, Facility, HFR_Code, DATIM_Uid, TELBEZOAnalyticsVersion,
        TELBEZO2Version, DateGenerated, DateReceived, PeriodStartDate, PeriodEndDate
    FROM @xTypeDBSCollection12Months;

    RETURN @@ROWCOUNT;
END
GO

-- DBSCollection24Month records.
CREATE TABLE dbo.DBSCollection24Months
(
    Id INT IDENTITY(1,1) NOT NULL,
    Reached24MonthsOfAge INT NOT NULL,
    CollectedLessThanOrExactly2MonthsOfAge INT NOT NULL,
    Collected2To12MonthsOfAge INT NOT NULL,
    NotCollected INT NOT NULL,
    DiedPriorToCollecting INT NOT NULL,
    FacilityId INT NULL,
    PeriodId INT NULL,
    LatestData BIT NULL,
    Agency NVARCHAR(250) NULL,
    Partner NVARCHAR(250) NULL,
    Tier INT NULL,
    Region NVARCHAR(250) NULL,
    Council NVARCHAR(250) NULL,
    Facility NVARCHAR(250) NULL,
    HFR_Code NVARCHAR(50) NULL,
    DATIM_Uid NVARCHAR(50) NULL,
    TELBEZOAnalyticsVersion NVARCHAR(50) NULL,
    TELBEZO2Version NVARCHAR(50) NULL,
    DateGenerated DATETIME NULL,
    DateReceived DATETIME NULL,
    PeriodStartDate DATETIME NOT NULL,
    PeriodEndDate DATETIME NOT NULL,
    CONSTRAINT [PK_dbo.DBSCollection24Months] PRIMARY KEY (Id)
);
GO

CREATE TYPE dbo.xTypeDBSCollection24Months AS TABLE
(
    Reached24MonthsOfAge INT NOT NULL,
    CollectedLessThanOrExactly2MonthsOfAge INT NOT NULL,
    Collected2To12MonthsOfAge INT NOT NULL,
    NotCollected INT NOT NULL,
    DiedPriorToCollecting INT NOT NULL,
    FacilityId INT NULL,
    PeriodId INT NULL,
    LatestData BIT NULL,
    Agency NVARCHAR(250) NULL,
    Partner NVARCHAR(250) NULL,
    Tier INT NULL,
    Region NVARCHAR(250) NULL,
    Council NVARCHAR(250) NULL,
    Facility NVARCHAR(250) NULL,
    HFR_Code NVARCHAR(50) NULL,
    DATIM_Uid NVARCHAR(50) NULL,
    TELBEZOAnalyticsVersion NVARCHAR(50) NULL,
    TELBEZO2Version NVARCHAR(50) NULL,
    DateGenerated DATETIME NULL,
    DateReceived DATETIME NULL,
    PeriodStartDate DATETIME NOT NULL,
    PeriodEndDate DATETIME NOT NULL
);
GO

CREATE PROCEDURE dbo.InsertDBSCollection24Months
    @xTypeDBSCollection24Months dbo.xTypeDBSCollection24Months READONLY
AS
BEGIN
    SET NOCOUNT ON;

    INSERT INTO dbo.DBSCollection24Months
    (
        Reached24MonthsOfAge, CollectedLessThanOrExactly2MonthsOfAge, Collected2To12MonthsOfAge,
        NotCollected, DiedPriorToCollecting, FacilityId, PeriodId, LatestData, Agency, Partner,
        Tier, Region, Council, Facility, HFR_Code, DATIM_Uid, TELBEZOAnalyticsVersion,
        TELBEZO2Version, DateGenerated, DateReceived, PeriodStartDate, PeriodEndDate
    )
    SELECT
        Reached24MonthsOfAge, CollectedLessThanOrExactly2MonthsOfAge, Collected2To12MonthsOfAge,
        NotCollected, DiedPriorToCollecting, FacilityId, PeriodId, LatestData, Agency, Partner,
        Tier, Region, Council, Facility, HFR_Code, DATIM_Uid, TELBEZOAnalyticsVersion,
        TELBEZO2Version, DateGenerated, DateReceived, PeriodStartDate, PeriodEndDate
    FROM @xTypeDBSCollection24Months;

    RETURN @@ROWCOUNT;
END
GO

-- DBSCollection2Month records.
CREATE TABLE dbo.DBSCollection2Months
(
    Id INT IDENTITY(1,1) NOT NULL,
    HEIAttaining2MoOfAge INT NOT NULL,
    CollectedLessThanOrExactly2MonthsOfAge INT NOT NULL,
    NotCollectedLessThanOrExactly2MonthsOfAge INT NOT NULL,
    DiedPriorToCollection INT NOT NULL,
    FacilityId INT NULL,
    PeriodId INT NULL,
    LatestData BIT NULL,
    Agency NVARCHAR(250) NULL,
    Partner NVARCHAR(250) NULL,
    Tier INT NULL,
    Region NVARCHAR(250) NULL,
    Council NVARCHAR(250) NULL,
    Facility NVARCHAR(250) NULL,
    HFR_Code NVARCHAR(50) NULL,
    DATIM_Uid NVARCHAR(50) NULL,
    TELBEZOAnalyticsVersion NVARCHAR(50) NULL,
    TELBEZO2Version NVARCHAR(50) NULL,
    DateGenerated DATETIME NULL,
    DateReceived DATETIME NULL,
    PeriodStartDate DATETIME NOT NULL,
    PeriodEndDate DATETIME NOT NULL,
    CONSTRAINT [PK_dbo.DBSCollection2Months] PRIMARY KEY (Id)
);
GO

CREATE TYPE dbo.xTypeDBSCollection2Months AS TABLE
(
    HEIAttaining2MoOfAge INT NOT NULL,
    CollectedLessThanOrExactly2MonthsOfAge INT NOT NULL,
    NotCollectedLessThanOrExactly2MonthsOfAge INT NOT NULL,
    DiedPriorToCollection INT NOT NULL,
    FacilityId INT NULL,
    PeriodId INT NULL,
    LatestData BIT NULL,
    Agency NVARCHAR(250) NULL,
    Partner NVARCHAR(250) NULL,
    Tier INT NULL,
    Region NVARCHAR(250) NULL,
    Council NVARCHAR(250) NULL,
    Facility NVARCHAR(250) NULL,
    HFR_Code NVARCHAR(50) NULL,
    DATIM_Uid NVARCHAR(50) NULL,
    TELBEZOAnalyticsVersion NVARCHAR(50) NULL,
    TELBEZO2Version NVARCHAR(50) NULL,
    DateGenerated DATETIME NULL,
    DateReceived DATETIME NULL,
    PeriodStartDate DATETIME NOT NULL,
    PeriodEndDate DATETIME NOT NULL
);
GO

CREATE PROCEDURE dbo.InsertDBSCollection2Months
    @xTypeDBSCollection2Months dbo.xTypeDBSCollection2Months READONLY
AS
BEGIN
    SET NOCOUNT ON;

    INSERT INTO dbo.DBSCollection2Months
    (
        HEIAttaining2MoOfAge, CollectedLessThanOrExactly2MonthsOfAge,
        NotCollectedLessThanOrExactly2MonthsOfAge, DiedPriorToCollection, FacilityId, PeriodId,
        LatestData, Agency, Partner, Tier, Region, Council, Facility, HFR_Code, DATIM_Uid,
        TELBEZOAnalyticsVersion, TELBEZO2Version, DateGenerated, DateReceived, PeriodStartDate,
        PeriodEndDate
    )
    SELECT
        HEIAttaining2MoOfAge, CollectedLessThanOrExactly2MonthsOfAge,
        NotCollectedLessThanOrExactly2MonthsOfAge, DiedPriorToCollection, FacilityId, PeriodId,
        LatestData, Agency, Partner, Tier, Region, Council, Facility, HFR_Code, DATIM_Uid,
        TELBEZOAnalyticsVersion, TELBEZO2Version, DateGenerated, DateReceived, PeriodStartDate,
        PeriodEndDate
    FROM @xTypeDBSCollection2Months;

    RETURN @@ROWCOUNT;
END
GO

-- DBSSampleCollectionToResultsReturn records.
CREATE TABLE dbo.DBSSampleCollectionToResultsReturns
(
    Id INT IDENTITY(1,1) NOT NULL,
    SamplesCollected INT NOT NULL,
    ResultsReceived INT NOT NULL,
    ResultsNotReceived INT NOT NULL,
    ResultsReceivedLessThanOrExactly2Weeks INT NOT NULL,
    ResultsReceivedMoreThan2Weeks INT NOT NULL,
    ResultsReceivedMoreThan1Month INT NOT NULL,
    ResultsReceivedLessThanOrExactly1Month INT NOT NULL,
    ResultsGivenToCaregiver INT NOT NULL,
    ResultsNotGivenToCaregiver INT NOT NULL,
    ResultsGivenToCaregiverPOS INT NOT NULL,
    ResultsGivenToCaregiverNEG INT NOT NULL,
    ResultsNotGivenToCaregiverPos INT NOT NULL,
    ResultsNotGivenToCaregiverNeg INT NOT NULL,
    FacilityId INT NULL,
    PeriodId INT NULL,
    LatestData BIT NULL,
    Agency NVARCHAR(250) NULL,
    Partner NVARCHAR(250) NULL,
    Tier INT NULL,
    Region NVARCHAR(250) NULL,
    Council NVARCHAR(250) NULL,
    Facility NVARCHAR(250) NULL,
    HFR_Code NVARCHAR(50) NULL,
    DATIM_Uid NVARCHAR(50) NULL,
    TELBEZOAnalyticsVersion NVARCHAR(50) NULL,
    TELBEZO2Version NVARCHAR(50) NULL,
    DateGenerated DATETIME NULL,
    DateReceived DATETIME NULL,
    PeriodStartDate DATETIME NOT NULL,
    PeriodEndDate DATETIME NOT NULL,
    CONSTRAINT [PK_dbo.DBSSampleCollectionToResultsReturns] PRIMARY KEY (Id)
);
GO

CREATE TYPE dbo.xtypeDBSSampleCollectionToResultsReturns AS TABLE
(
    SamplesCollected INT NOT NULL,
    ResultsReceived INT NOT NULL,
    ResultsNotReceived INT NOT NULL,
    ResultsReceivedLessThanOrExactly2Weeks INT NOT NULL,
    ResultsReceivedMoreThan2Weeks INT NOT NULL,
    ResultsReceivedMoreThan1Month INT NOT NULL,
    ResultsReceivedLessThanOrExactly1Month INT NOT NULL,
    ResultsGivenToCaregiver INT NOT NULL,
    ResultsNotGivenToCaregiver INT NOT NULL,
    ResultsGivenToCaregiverPOS INT NOT NULL,
    ResultsGivenToCaregiverNEG INT NOT NULL,
    ResultsNotGivenToCaregiverPos INT NOT NULL,
    ResultsNotGivenToCaregiverNeg INT NOT NULL,
    FacilityId INT NULL,
    PeriodId INT NULL,
    LatestData BIT NULL,
    Agency NVARCHAR(250) NULL,
    Partner NVARCHAR(250) NULL,
    Tier INT NULL,
    Region NVARCHAR(250) NULL,
    Council NVARCHAR(250) NULL,
    Facility NVARCHAR(250) NULL,
    HFR_Code NVARCHAR(50) NULL,
    DATIM_Uid NVARCHAR(50) NULL,
    TELBEZOAnalyticsVersion NVARCHAR(50) NULL,
    TELBEZO2Version NVARCHAR(50) NULL,
    DateGenerated DATETIME NULL,
    DateReceived DATETIME NULL,
    PeriodStartDate DATETIME NOT NULL,
    PeriodEndDate DATETIME NOT NULL
);
GO

CREATE PROCEDURE dbo.InsertDBSSampleCollectionToResultsReturns
    @xtypeDBSSampleCollectionToResultsReturns dbo.xtypeDBSSampleCollectionToResultsReturns READONLY
AS
BEGIN
    SET NOCOUNT ON;

    INSERT INTO dbo.DBSSampleCollectionToResultsReturns
    (
        SamplesCollected, ResultsReceived, ResultsNotReceived,
        ResultsReceivedLessThanOrExactly2Weeks, ResultsReceivedMoreThan2Weeks,
        ResultsReceivedMoreThan1Month, ResultsReceivedLessThanOrExactly1Month,
        ResultsGivenToCaregiver, ResultsNotGivenToCaregiver, ResultsGivenToCaregiverPOS,
        ResultsGivenToCaregiverNEG, ResultsNotGivenToCaregiverPos, ResultsNotGivenToCaregiverNeg,
        FacilityId, PeriodId, LatestData, Agency, Partner, Tier, Region, Council, Facility,
        HFR_Code, DATIM_Uid, TELBEZOAnalyticsVersion, TELBEZO2Version, DateGenerated, DateReceived,
        PeriodStartDate, PeriodEndDate
    )
    SELECT
        SamplesCollected, ResultsReceived, ResultsNotReceived,
        ResultsReceivedLessThanOrExactly2Weeks, ResultsReceivedMoreThan2Weeks,
        ResultsReceivedMoreThan1Month, ResultsReceivedLessThanOrExactly1Month,
        ResultsGivenToCaregiver, ResultsNotGivenToCaregiver, ResultsGivenToCaregiverPOS,
        ResultsGivenToCaregiverNEG, ResultsNotGivenToCaregiverPos, ResultsNotGivenToCaregiverNeg,
        FacilityId, PeriodId, LatestData, Agency, Partner, Tier, Region, Council, Facility,
        HFR_Code, DATIM_Uid, TELBEZOAnalyticsVersion, TELBEZO2Version, DateGenerated, DateReceived,
        PeriodStartDate, PeriodEndDate
    FROM @xtypeDBSSampleCollectionToResultsReturns;

    RETURN @@ROWCOUNT;
END
GO

-- ETL payloads: one <ETLPayload> document per ETL table of a submission. The procedure returns the
-- new payload's Id.
CREATE TABLE dbo.ETLXMLPayloads
(
    Id INT IDENTITY(1,1) NOT NULL,
    XmlData XML NOT NULL,
    CONSTRAINT [PK_dbo.ETLXMLPayloads] PRIMARY KEY (Id)
);
GO

CREATE PROCEDURE dbo.spInsertETLXMLPayload
    @XmlData XML
AS
BEGIN
    SET NOCOUNT ON;

    INSERT INTO dbo.ETLXMLPayloads (XmlData) VALUES (@XmlData);

    RETURN CAST(SCOPE_IDENTITY() AS INT);
END
GO
