-- The database objects of the DAC database that JalvaLin (004) calls and that no context maps:
-- the table type and procedure that store CQI records in QuickCQIDatas, and the procedure run after
-- each submission. Run this script once on the DAC database, after JalvaLin's first start has
-- created that database.
--
-- The columns of a table type are in the order in which JalvaLin builds its DataTable (the
-- record's mapped properties in declaration order, without Id, FacilityInfo and Period): the
-- values travel without column names. Each Insert procedure returns the number of rows it
-- inserted, which JalvaLin compares with the number of rows it sent.

-- CQI records; QuickCQIDatas is the table that DACDbContext maps.
CREATE TYPE dbo.xtypeQuickCQIDatas AS TABLE
(
    Agency NVARCHAR(250) NULL,
    Partner NVARCHAR(250) NULL,
    Tier INT NULL,
    Region NVARCHAR(250) NULL,
    Council NVARCHAR(250) NULL,
    Facility NVARCHAR(250) NULL,
    MOH_Uid NVARCHAR(50) NULL,
    DATIM_Uid NVARCHAR(50) NULL,
    AnalyticsVersion NVARCHAR(50) NULL,
    DACVersion NVARCHAR(50) NULL,
    TELBEZO2Version NVARCHAR(50) NULL,
    DateGenerated DATETIME NULL,
    DateReceived DATETIME NULL,
    PeriodStartDate DATETIME NOT NULL,
    PeriodEndDate DATETIME NOT NULL,
    TX_CURR_90 INT NULL,
    TX_CURR_90_Peds INT NULL,
    TX_CURR_30 INT NULL,
    TX_CURR_30_Peds INT NULL,
    TX_NEW INT NULL,
    TX_NEW_Peds INT NULL,
    VisitDataQuality_Num INT NULL,
    VisitDataQuality_Denom FLOAT NULL,
    TX_CURR_DataQuality_Num INT NULL,
    TX_CURR_DataQuality_Denom INT NULL,
    SDI_Num INT NULL,
    SDI_Num_Peds INT NULL,
    SDI_Denom INT NULL,
    SDI_Denom_Peds INT NULL,
    _3MMD_Num INT NULL,
    _3MMD_Num_Peds INT NULL,
    _3MMD_Denom INT NULL,
    _3MMD_Denom_Peds INT NULL,
    _6MMD_Num INT NULL,
    _6MMD_Num_Peds INT NULL,
    _6MMD_Denom INT NULL,
    _6MMD_Denom_Peds INT NULL,
    AppointmentAdherence_Num INT NULL,
    AppointmentAdherence_Num_Peds INT NULL,
    AppointmentAdherence_Denom INT NULL,
    AppointmentAdherence_Denom_Peds INT NULL,
    RecentRetention_Num INT NULL,
    RecentRetention_Num_Peds INT NULL,
    RecentRetention_Denom INT NULL,
    RecentRetention_Denom_Peds INT NULL,
    DTGUptake_Num INT NULL,
    DTGUptake_Num_Peds INT NULL,
    DTGUptake_Denom INT NULL,
    DTGUptake_Denom_Peds INT NULL,
    PediatricART_Num INT NULL,
    PediatricART_Denom INT NULL,
    IPT_Num INT NULL,
    IPT_Num_Peds INT NULL,
    IPT_Denom INT NULL,
    IPT_Denom_Peds INT NULL,
    VLCoverage_Num INT NULL,
    VLCoverage_Num_Peds INT NULL,
    VLCoverage_Denom INT NULL,
    VLCoverage_Denom_Peds INT NULL,
    VLSuppression_Num INT NULL,
    VLSuppression_Num_Peds INT NULL,
    VLSuppression_Denom INT NULL,
    VLSuppression_Denom_Peds INT NULL,
    VLLessThan50 INT NULL,
    VLUndetected INT NULL,
    EAC_Initiation_Rate_Num INT NULL,
    EAC_Initiation_Rate_Denom_50 INT NULL,
    EAC_Initiation_Rate_Denom_1000 INT NULL,
    EarlyRetention_Num INT NULL,
    EarlyRetention_Num_Peds INT NULL,
    EarlyRetention_Denom INT NULL,
    EarlyRetention_Denom_Peds INT NULL,
    TX_NEW_FemaleAdults INT NULL,
    TX_NEW_MaleAdults INT NULL,
    Crude_Resupression_Rate_Num_50 INT NULL,
    Crude_Resupression_Rate_Den_50 INT NULL,
    Crude_Resupression_Rate_Num_1000 INT NULL,
    Crude_Resupression_Rate_Den_1000 INT NULL,
    TransferRate_Num INT NULL,
    TransferRate_Num_Peds INT NULL,
    TransferRate_Denom INT NULL,
    TransferRate_Denom_Peds INT NULL,
    DeathRate_Num INT NULL,
    DeathRate_Num_Peds INT NULL,
    DeathRate_Denom INT NULL,
    DeathRate_Denom_Peds INT NULL,
    _12moRet_Num INT NULL,
    _12moRet_Num_Peds INT NULL,
    _12moRet_Denom INT NULL,
    _12moRet_Denom_Peds INT NULL,
    EID2Months_Num INT NULL,
    EID2Months_Denom INT NULL,
    EID12Months_Num INT NULL,
    EID12Months_Denom INT NULL,
    FacilityId INT NULL,
    PeriodId INT NULL,
    LatestData BIT NULL
);
GO

CREATE PROCEDURE dbo.InsertQuickCQIData
    @xtypeQuickCQIDatas dbo.xtypeQuickCQIDatas READONLY
AS
BEGIN
    SET NOCOUNT ON;

    INSERT INTO dbo.QuickCQIDatas
    (
        Agency, Partner, Tier, Region, Council, Facility, MOH_Uid, DATIM_Uid, AnalyticsVersion,
        DACVersion, TELBEZO2Version, DateGenerated, DateReceived, PeriodStartDate, PeriodEndDate,
        TX_CURR_90, TX_CURR_90_Peds, TX_CURR_30, TX_CURR_30_Peds, TX_NEW, TX_NEW_Peds,
        VisitDataQuality_Num, VisitDataQuality_Denom, TX_CURR_DataQuality_Num,
        TX_CURR_DataQuality_Denom, SDI_Num, SDI_Num_Peds, SDI_Denom, SDI_Denom_Peds, _3MMD_Num,
        _3MMD_Num_Peds, _3MMD_Denom, _3MMD_Denom_Peds, _6MMD_Num, _6MMD_Num_Peds, _6MMD_Denom,
        _6MMD_Denom_Peds, AppointmentAdherence_Num, AppointmentAdherence_Num_Peds,
        AppointmentAdherence_Denom, AppointmentAdherence_Denom_Peds, RecentRetention_Num,
        RecentRetention_Num_Peds, RecentRetention_Denom, RecentRetention_Denom_Peds, DTGUptake_Num,
        DTGUptake_Num_Peds, DTGUptake_Denom, DTGUptake_Denom_Peds, PediatricART_Num,
        PediatricART_Denom, IPT_Num, IPT_Num_Peds, IPT_Denom, IPT_Denom_Peds, VLCoverage_Num,
        VLCoverage_Num_Peds, VLCoverage_Denom, VLCoverage_Denom_Peds, VLSuppression_Num,
        VLSuppression_Num_Peds, VLSuppression_Denom, VLSuppression_Denom_Peds, VLLessThan50,
        VLUndetected, EAC_Initiation_Rate_Num, EAC_Initiation_Rate_Denom_50,
        EAC_Initiation_Rate_Denom_1000, EarlyRetention_Num, EarlyRetention_Num_Peds,
        EarlyRetention_Denom, EarlyRetention_Denom_Peds, TX_NEW_FemaleAdults, TX_NEW_MaleAdults,
        Crude_Resupression_Rate_Num_50, Crude_Resupression_Rate_Den_50,
        Crude_Resupression_Rate_Num_1000, Crude_Resupression_Rate_Den_1000, TransferRate_Num,
        TransferRate_Num_Peds, TransferRate_Denom, TransferRate_Denom_Peds, DeathRate_Num,
        DeathRate_Num_Peds, DeathRate_Denom, DeathRate_Denom_Peds, _12moRet_Num, _12moRet_Num_Peds,
        _12moRet_Denom, _12moRet_Denom_Peds, EID2Months_Num, EID2Months_Denom, EID12Months_Num,
        EID12Months_Denom, FacilityId, PeriodId, LatestData
    )
    SELECT
        Agency, Partner, Tier, Region, Council, Facility, MOH_Uid, DATIM_Uid, AnalyticsVersion,
        DACVersion, TELBEZO2Version, DateGenerated, DateReceived, PeriodStartDate, PeriodEndDate,
        TX_CURR_90, TX_CURR_90_Peds, TX_CURR_30, TX_CURR_30_Peds, TX_NEW, TX_NEW_Peds,
        VisitDataQuality_Num, VisitDataQuality_Denom, TX_CURR_DataQuality_Num,
        TX_CURR_DataQuality_Denom, SDI_Num, SDI_Num_Peds, SDI_Denom, SDI_Denom_Peds, _3MMD_Num,
        _3MMD_Num_Peds, _3MMD_Denom, _3MMD_Denom_Peds, _6MMD_Num, _6MMD_Num_Peds, _6MMD_Denom,
        _6MMD_Denom_Peds, AppointmentAdherence_Num, AppointmentAdherence_Num_Peds,
        AppointmentAdherence_Denom, AppointmentAdherence_Denom_Peds, RecentRetention_Num,
        RecentRetention_Num_Peds, RecentRetention_Denom, RecentRetention_Denom_Peds, DTGUptake_Num,
        DTGUptake_Num_Peds, DTGUptake_Denom, DTGUptake_Denom_Peds, PediatricART_Num,
        PediatricART_Denom, IPT_Num, IPT_Num_Peds, IPT_Denom, IPT_Denom_Peds, VLCoverage_Num,
        VLCoverage_Num_Peds, VLCoverage_Denom, VLCoverage_Denom_Peds, VLSuppression_Num,
        VLSuppression_Num_Peds, VLSuppression_Denom, VLSuppression_Denom_Peds, VLLessThan50,
        VLUndetected, EAC_Initiation_Rate_Num, EAC_Initiation_Rate_Denom_50,
        EAC_Initiation_Rate_Denom_1000, EarlyRetention_Num, EarlyRetention_Num_Peds,
        EarlyRetention_Denom, EarlyRetention_Denom_Peds, TX_NEW_FemaleAdults, TX_NEW_MaleAdults,
        Crude_Resupression_Rate_Num_50, Crude_Resupression_Rate_Den_50,
        Crude_Resupression_Rate_Num_1000, Crude_Resupression_Rate_Den_1000, TransferRate_Num,
        TransferRate_Num_Peds, TransferRate_Denom, TransferRate_Denom_Peds, DeathRate_Num,
        DeathRate_Num_Peds, DeathRate_Denom, DeathRate_Denom_Peds, _12moRet_Num, _12moRet_Num_Peds,
        _12moRet_Denom, _12moRet_Denom_Peds, EID2Months_Num, EID2Months_Denom, EID12Months_Num,
        EID12Months_Denom, FacilityId, PeriodId, LatestData
    FROM @xtypeQuickCQIDatas;

    RETURN @@ROWCOUNT;
END
GO

-- Run by JalvaLin after all the records of one submission are stored. For each period of the
-- facility, the CQI row stored last becomes the latest data (LatestData = 1) and the earlier rows of
-- that period get NULL, the two values QuickCQIData.SetLatestData uses; reports read only the rows
-- with LatestData = 1.
CREATE PROCEDURE dbo.sp_SynchronizeData
    @Facility_Hfr_Code NVARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON;

    UPDATE dbo.QuickCQIDatas
    SET LatestData = CASE
            WHEN Id = (SELECT MAX(s.Id) FROM dbo.QuickCQIDatas s
                       WHERE s.FacilityId = QuickCQIDatas.FacilityId AND s.PeriodId = QuickCQIDatas.PeriodId)
            THEN 1
            ELSE NULL
        END
    WHERE MOH_Uid = @Facility_Hfr_Code;

    RETURN 0;
END
GO
