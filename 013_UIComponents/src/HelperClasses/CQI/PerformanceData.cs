/*
 * Turns one month of CQI indicator counts into points and percentage scores. Either record
 * constructor copies the numerator and denominator pairs, then Evaluate builds one
 * PerformanceScore per indicator and sums their Value and Max into section, overall and derived
 * totals. The list constructor first sums the facility records into one and scores that. Every
 * figure is computed once in the constructor and cannot be set from outside afterwards, so a
 * changed record needs a new PerformanceData.
 */
using DataModels.Models.Reporting;
using System.Collections.Generic;
using System.Linq;

namespace UIComponents.HelperClasses.CQI
{
    /// <summary>
    /// The CQI figures of one facility (or of a sum of facilities) for one month, each indicator
    /// scored by its PerformanceScore, and the points summed into the data quality score (section
    /// B), the service delivery score (sections C to F) and the overall score. A null record gives
    /// no figures, no points and scores of 0.
    /// </summary>
    public class PerformanceData
    {
        /// <summary>
        /// Only the record that built this instance is set. QuickCqiData is set by the QuickCQIData
        /// constructor, and CqiData by the other two (for a list, the summed record); the other one
        /// stays null.
        /// </summary>
        public QuickCQIData QuickCqiData { get; private set; }
        public TaskResultsCQIData CqiData { get; private set; }

        /// <summary>
        /// The facility records summed into CqiData; Count is the number of reporting sites.
        /// </summary>
        public List<TaskResultsCQIData> CqiDatas { get; private set; }

        /// <summary>
        /// Copied unchanged from the record, and all stay null when it is null. TX_NEW and
        /// TX_CURR_30 are carried but are not scored by Evaluate.
        /// </summary>
        public int? TX_NEW { get; private set; }
        public int? TX_CURR_30 { get; private set; }
        public int? VisitDataQuality_Num { get; private set; }
        /// <summary>
        /// The one denominator typed double?, passed to its PerformanceScore as it is.
        /// </summary>
        public double? VisitDataQuality_Denom { get; private set; }
        public int? TX_CURR_DataQuality_Num { get; private set; }
        public int? TX_CURR_DataQuality_Denom { get; private set; }
        public int? SDI_Num { get; private set; }
        public int? SDI_Denom { get; private set; }
        public int? EarlyRetention_Num { get; private set; }
        public int? EarlyRetention_Denom { get; private set; }
        public int? AppointmentAdherence_Num { get; private set; }
        public int? AppointmentAdherence_Denom { get; private set; }
        public int? RecentRetention_Num { get; private set; }
        public int? RecentRetention_Denom { get; private set; }
        public int? _12moRet_Num { get; private set; }
        public int? _12moRet_Denom { get; private set; }
        public int? DTGUptake_Num { get; private set; }
        public int? DTGUptake_Denom { get; private set; }
        public int? PediatricART_Num { get; private set; }
        public int? PediatricART_Denom { get; private set; }
        public int? _3MMD_Num { get; private set; }
        public int? _3MMD_Denom { get; private set; }
        public int? _6MMD_Num { get; private set; }
        public int? _6MMD_Denom { get; private set; }
        public int? EID2Months_Num { get; private set; }
        public int? EID2Months_Denom { get; private set; }
        public int? EID12Months_Num { get; private set; }
        public int? EID12Months_Denom { get; private set; }
        public int? IPT_Num { get; private set; }
        public int? IPT_Denom { get; private set; }
        public int? VLCoverage_Num { get; private set; }
        public int? VLCoverage_Denom { get; private set; }
        public int? VLSuppression_Num { get; private set; }
        public int? VLSuppression_Denom { get; private set; }

        /// <summary>
        /// Same day initiation, early retention and the EID measures apply only in a month that has
        /// clients to count (a denominator above 0); otherwise their points are left out.
        /// </summary>
        public bool IsSDIApplicable => SDI_Denom.GetValueOrDefault() > 0;
        /// <summary>
        /// GetValueOrDefault turns a null denominator into 0, so a missing figure also makes the
        /// measure not applicable. For example, SDI_Denom null or 0 gives false, and 12 gives true.
        /// </summary>
        public bool IsEarlyRetentionApplicable => EarlyRetention_Denom.GetValueOrDefault() > 0;
        public bool IsEID2MonthsApplicable => EID2Months_Denom.GetValueOrDefault() > 0;
        public bool IsEID12MonthsApplicable => EID12Months_Denom.GetValueOrDefault() > 0;

        /// <summary>
        /// Built by Evaluate. Each pairs an indicator's numerator and denominator with its
        /// PerformingArea, and its Value and Max supply the points summed into the totals below.
        /// </summary>
        public PerformanceScore VisitDataQualityScore { get; private set; }
        public PerformanceScore TX_CURRDataQualityScore { get; private set; }
        public PerformanceScore SDIScore { get; private set; }
        public PerformanceScore EarlyRetentionScore { get; private set; }
        public PerformanceScore AppointmentAdherenceScore { get; private set; }
        public PerformanceScore RecentRetentionScore { get; private set; }
        public PerformanceScore _12moRetScore { get; private set; }
        public PerformanceScore DTGUptakeScore { get; private set; }
        public PerformanceScore PediatricARTScore { get; private set; }
        public PerformanceScore _3MMDScore { get; private set; }
        public PerformanceScore _6MMDScore { get; private set; }
        public PerformanceScore EID2MonthsScore { get; private set; }
        public PerformanceScore EID12MonthsScore { get; private set; }
        public PerformanceScore IPTScore { get; private set; }
        public PerformanceScore VLCoverageScore { get; private set; }
        public PerformanceScore VLSuppressionScore { get; private set; }

        /// <summary>
        /// Points scored over the points possible (the Max of every scored indicator), as a
        /// fraction: 0.75 is 75%.
        /// </summary>
        public double Score { get; private set; }
        /// <summary>
        /// ScoreNum and ScoreDenom are the data quality and service delivery numerators and
        /// denominators added together, so the three fractions agree. Score is ScoreNum over
        /// ScoreDenom, or 0 when that denominator is 0.
        /// </summary>
        public int ScoreNum { get; private set; }
        public int ScoreDenom { get; private set; }
        public double DataQualityScore { get; private set; }
        public int DataQualityScoreNum { get; private set; }
        public int DataQualityScoreDenom { get; private set; }
        public double ServiceDeliveryScore { get; private set; }
        public int ServiceDeliveryScoreNum { get; private set; }
        public int ServiceDeliveryScoreDenom { get; private set; }

        /// <summary>
        /// True when a measure is not applicable this month: it keeps its Max in ScoreDenom, and
        /// the derived figures below leave it out. __Score and __ServiceDeliveryScore are
        /// percentages (0 to 100).
        /// </summary>
        public bool HasDerivedDenom { get; private set; }
        /// <summary>
        /// __ScoreNum is ScoreNum unchanged; only the denominator gives up the Max of the
        /// non-applicable measures.
        /// </summary>
        public double __Score { get; private set; }
        public double __ServiceDeliveryScore { get; private set; }
        public int __ScoreNum { get; private set; }
        public int __ScoreDenom { get; private set; }

        /// <summary>
        /// CopyIndicators must run before Evaluate, which reads only the copied properties. With a
        /// null record they all stay null and every score is 0.
        /// </summary>
        public PerformanceData(QuickCQIData data)
        {
            QuickCqiData = data;
            if (data != null)
                CopyIndicators(data);
            Evaluate();
        }

        /// <summary>
        /// Same steps as the QuickCQIData constructor; also the target of the list constructor's
        /// chained call.
        /// </summary>
        public PerformanceData(TaskResultsCQIData data)
        {
            CqiData = data;
            if (data != null)
                CopyIndicators(data);
            Evaluate();
        }

        /// <summary>
        /// QuickCQIData and TaskResultsCQIData name their indicators alike.
        /// </summary>
        private void CopyIndicators(dynamic data)
        {
            // The dynamic argument is bound at run time. A record type lacking one of these
            // members throws RuntimeBinderException, and each value is converted to the property's
            // type at that point.
            TX_NEW = data.TX_NEW;
            TX_CURR_30 = data.TX_CURR_30;
            VisitDataQuality_Num = data.VisitDataQuality_Num;
            VisitDataQuality_Denom = data.VisitDataQuality_Denom;
            TX_CURR_DataQuality_Num = data.TX_CURR_DataQuality_Num;
            TX_CURR_DataQuality_Denom = data.TX_CURR_DataQuality_Denom;
            SDI_Num = data.SDI_Num;
            SDI_Denom = data.SDI_Denom;
            EarlyRetention_Num = data.EarlyRetention_Num;
            EarlyRetention_Denom = data.EarlyRetention_Denom;
            AppointmentAdherence_Num = data.AppointmentAdherence_Num;
            AppointmentAdherence_Denom = data.AppointmentAdherence_Denom;
            RecentRetention_Num = data.RecentRetention_Num;
            RecentRetention_Denom = data.RecentRetention_Denom;
            _12moRet_Num = data._12moRet_Num;
            _12moRet_Denom = data._12moRet_Denom;
            DTGUptake_Num = data.DTGUptake_Num;
            DTGUptake_Denom = data.DTGUptake_Denom;
            PediatricART_Num = data.PediatricART_Num;
            PediatricART_Denom = data.PediatricART_Denom;
            _3MMD_Num = data._3MMD_Num;
            _3MMD_Denom = data._3MMD_Denom;
            _6MMD_Num = data._6MMD_Num;
            _6MMD_Denom = data._6MMD_Denom;
            EID2Months_Num = data.EID2Months_Num;
            EID2Months_Denom = data.EID2Months_Denom;
            EID12Months_Num = data.EID12Months_Num;
            EID12Months_Denom = data.EID12Months_Denom;
            IPT_Num = data.IPT_Num;
            IPT_Denom = data.IPT_Denom;
            VLCoverage_Num = data.VLCoverage_Num;
            VLCoverage_Denom = data.VLCoverage_Denom;
            VLSuppression_Num = data.VLSuppression_Num;
            VLSuppression_Denom = data.VLSuppression_Denom;
        }

        /// <summary>
        /// Scores the sum of the records; null entries (sites without data that month) add nothing.
        /// </summary>
        public PerformanceData(List<TaskResultsCQIData> datas) : this(datas.Aggregate((TaskResultsCQIData)null, (sum, d) => sum + d))
        {
            // Runs after the chained constructor has already evaluated the summed record, so
            // Evaluate sees CqiDatas as null. An empty list aggregates to the null seed and scores
            // like a null record, and a null list throws ArgumentNullException from Aggregate.
            CqiDatas = datas;
        }

        /// <summary>
        /// Scores the copied figures in one pass; it is called once per instance, last in each
        /// record constructor.
        /// </summary>
        private void Evaluate()
        {
            VisitDataQualityScore = new PerformanceScore(VisitDataQuality_Num, VisitDataQuality_Denom, PerformingArea.VISIT_DATA_QUALITY);
            TX_CURRDataQualityScore = new PerformanceScore(TX_CURR_DataQuality_Num, TX_CURR_DataQuality_Denom, PerformingArea.TX_CURR_DATA_QUALITY);
            // The object initializer sets isApplicable after the PerformanceScore constructor has
            // returned. Only these four measures get the flag from the figures here.
            SDIScore = new PerformanceScore(SDI_Num, SDI_Denom, PerformingArea.SAME_DAY_INITIATION) { isApplicable = IsSDIApplicable };
            EarlyRetentionScore = new PerformanceScore(EarlyRetention_Num, EarlyRetention_Denom, PerformingArea.EARLY_RETENTION) { isApplicable = IsEarlyRetentionApplicable };
            AppointmentAdherenceScore = new PerformanceScore(AppointmentAdherence_Num, AppointmentAdherence_Denom, PerformingArea.APPOINTMENT_ADHERENCE);
            RecentRetentionScore = new PerformanceScore(RecentRetention_Num, RecentRetention_Denom, PerformingArea.RECENT_RETENTION);
            _12moRetScore = new PerformanceScore(_12moRet_Num, _12moRet_Denom, PerformingArea._12_MONTH_RETENTION);
            DTGUptakeScore = new PerformanceScore(DTGUptake_Num, DTGUptake_Denom, PerformingArea.DTG_UPTAKE);
            PediatricARTScore = new PerformanceScore(PediatricART_Num, PediatricART_Denom, PerformingArea.PEDIATRIC_ART);
            _3MMDScore = new PerformanceScore(_3MMD_Num, _3MMD_Denom, PerformingArea._3MMD);
            _6MMDScore = new PerformanceScore(_6MMD_Num, _6MMD_Denom, PerformingArea._6MMD);
            EID2MonthsScore = new PerformanceScore(EID2Months_Num, EID2Months_Denom, PerformingArea.EID_2_MONTHS) { isApplicable = IsEID2MonthsApplicable };
            EID12MonthsScore = new PerformanceScore(EID12Months_Num, EID12Months_Denom, PerformingArea.EID_12_MONTHS) { isApplicable = IsEID12MonthsApplicable };
            IPTScore = new PerformanceScore(IPT_Num, IPT_Denom, PerformingArea.IPT_ACHIEVEMENT);
            VLCoverageScore = new PerformanceScore(VLCoverage_Num, VLCoverage_Denom, PerformingArea.VIRAL_LOAD_COVERAGE);
            VLSuppressionScore = new PerformanceScore(VLSuppression_Num, VLSuppression_Denom, PerformingArea.VIRAL_LOAD_SUPPRESSION);

            // Section B; sections C (linkage), D (ARVs and dispensing), E (EID, TPT) and F (viral load).
            var dataQuality = new[] { VisitDataQualityScore, TX_CURRDataQualityScore };
            var serviceDelivery = new[] { SDIScore, EarlyRetentionScore, AppointmentAdherenceScore, RecentRetentionScore, _12moRetScore,
                DTGUptakeScore, PediatricARTScore, _3MMDScore, _6MMDScore, EID2MonthsScore, EID12MonthsScore, IPTScore, VLCoverageScore, VLSuppressionScore };

            // A null Value or Max counts as 0, so an indicator without points adds nothing to
            // either side. Example: data quality Values 4 and 3 with Max 5 each give 7/10, a
            // DataQualityScore of 0.7.
            DataQualityScoreNum = dataQuality.Sum(s => s.Value ?? 0);
            DataQualityScoreDenom = dataQuality.Sum(s => s.Max ?? 0);
            DataQualityScore = Fraction(DataQualityScoreNum, DataQualityScoreDenom);
            ServiceDeliveryScoreNum = serviceDelivery.Sum(s => s.Value ?? 0);
            ServiceDeliveryScoreDenom = serviceDelivery.Sum(s => s.Max ?? 0);
            ServiceDeliveryScore = Fraction(ServiceDeliveryScoreNum, ServiceDeliveryScoreDenom);
            ScoreNum = DataQualityScoreNum + ServiceDeliveryScoreNum;
            ScoreDenom = DataQualityScoreDenom + ServiceDeliveryScoreDenom;
            // Continuing the example with service delivery points of 28 out of 60: ScoreNum is 35,
            // ScoreDenom is 70 and Score is 0.5.
            Score = Fraction(ScoreNum, ScoreDenom);

            // Only the service delivery list is checked, so the data quality measures always keep
            // their Max.
            var notApplicableMax = serviceDelivery.Where(s => !s.isApplicable).Sum(s => s.Max ?? 0);
            HasDerivedDenom = notApplicableMax > 0;
            __ScoreNum = ScoreNum;
            // Example: if a non-applicable SDI has Max 10, __ScoreDenom is 60 and __Score is
            // 35/60*100, about 58.3, while Score stays 0.5.
            __ScoreDenom = ScoreDenom - notApplicableMax;
            __Score = Fraction(__ScoreNum, __ScoreDenom) * 100d;
            // Same idea for the section: 28 over 60 minus 10 gives 56.
            __ServiceDeliveryScore = Fraction(ServiceDeliveryScoreNum, ServiceDeliveryScoreDenom - notApplicableMax) * 100d;
        }

        private static double Fraction(int num, int denom)
        {
            // The int numerator is cast before dividing so the result keeps its fraction. A zero
            // denominator returns 0 instead of the NaN or infinity that double division would
            // give.
            return denom == 0 ? 0d : (double)num / denom;
        }
    }
}
