/*
 * Builds the table that one performance category is charted from, using a list of raw
 * PerformanceData records and three reporting periods. The constructor stores its inputs and
 * immediately calls PrepareCategoryData. That method fills a five-column Headers array and picks a
 * fixed set of labelled rows for the category code. It then walks Data once, turning each record's
 * numerator and denominator pairs into one PerformanceScore per row. Score i of every row always
 * comes from Data[i], so the score columns follow the order of the supplied list.
 */
using DataModels.Models;
using DataModels.Models.Reporting;
using System.Collections.Generic;

namespace UIComponents.HelperClasses.CQI
{
    /// <summary>
    /// This class organizes and translates the raw performance data for one category into the formatted categories to be visualized in the chart.
    /// </summary>
    public class PerformanceCategoryData
    {
        /// <summary>
        /// Category codes accepted by the constructor; only these seven values have a branch in
        /// PrepareCategoryData, and any other value ends in an exception.
        /// </summary>
        public const int PROGRAM_GROWTH = 1;
        public const int DATA_QUALITY = 2;
        public const int LINKAGE = 3;
        public const int RETENTION = 4;
        public const int MORTALITY = 5;
        public const int VIRAL_LOAD = 6;
        public const int EARLY_INFANT_DIAGNOSIS = 7;

        /// <summary>
        /// Used only to supply the column titles in Headers; no score calculation reads them.
        /// </summary>
        private Period period0;
        private Period period1;
        private Period period2;

        /// <summary>
        /// Built once during construction with exactly five entries: the category label, the three
        /// period descriptions, and a fixed score caption. The setter allows replacement
        /// afterwards, but nothing here rebuilds it.
        /// </summary>
        public string[] Headers { get; set; }
        /// <summary>
        /// One entry per indicator of the chosen category, in display order; each row's
        /// PerformanceScorings array has one slot per Data element.
        /// </summary>
        public PerformanceDataRow[] DataRows { get; set; }
        /// <summary>
        /// Set only by the constructor, so the row layout chosen from it cannot drift from the
        /// stored value.
        /// </summary>
        public int Category { get; private set; }

        /// <summary>
        /// Holds the list reference passed to the constructor. Rows are built from it once, so
        /// later changes to the list are not reflected in DataRows.
        /// </summary>
        public List<PerformanceData> Data { get; }

        /// <summary>
        /// Every input must be in place before PrepareCategoryData runs, because the rows are built
        /// inside the constructor; a caller receives an object whose Headers and DataRows are
        /// already filled.
        /// </summary>
        public PerformanceCategoryData(int category, List<PerformanceData> data, Period period0, Period period1, Period period2)
        {
            Category = category;
            Data = data;
            this.period0 = period0;
            this.period1 = period1;
            this.period2 = period2;
            // An unsupported category throws from here, so no instance is ever produced for it.
            PrepareCategoryData();
        }

        /// <summary>
        /// Each case follows the same two steps: allocate labelled rows sized to Data.Count, then
        /// loop once over Data and place the score built from record i at index i of every row. Row
        /// positions are hard-coded in both steps, so adding or reordering a row means changing the
        /// initializer and the loop indexes together.
        /// </summary>
        private void PrepareCategoryData()
        {
            // The null-conditional calls give a null column title when a period is null, without
            // throwing. Period columns appear in the order period2, period1, period0, and slot 0
            // stays empty until the switch writes the category label. Headers always has three
            // period columns, whatever the length of Data.
            Headers = new[] { string.Empty, period2?.ShortDescription, period1?.ShortDescription, period0?.ShortDescription, "Score (Max)" };

            // Data is first read inside the cases. A null list therefore throws only for a known
            // category, and an empty list yields rows whose score arrays have length zero.
            switch (Category)
            {
                // Program growth rows hold plain counts, so no denominator is passed and
                // HasSummarizedScore is false for both rows.
                case PROGRAM_GROWTH:
                    Headers[0] = "A. Program Growth";
                    DataRows = new[] {
                        new PerformanceDataRow
                        {
                            RowHeader = "1. TX NEW",
                            HasSummarizedScore = false,
                            PerformanceScorings = new PerformanceScore[Data.Count]
                        },
                        new PerformanceDataRow
                        {
                            RowHeader = "2. 1-month TX CURR",
                            HasSummarizedScore = false,
                            PerformanceScorings = new PerformanceScore[Data.Count]
                        }
                    };

                    // With three records, for example, each row ends up with scores 0, 1 and 2,
                    // taken from Data[0], Data[1] and Data[2] in that order.
                    for (var i = 0; i < Data.Count; i++)
                    {
                        // A null denominator is what marks these entries as counts rather than
                        // ratios.
                        var PerformanceScore = new PerformanceScore(Data[i].TX_NEW, null, PerformingArea.TX_NEW);
                        DataRows[0].PerformanceScorings[i] = PerformanceScore;
                        PerformanceScore = new PerformanceScore(Data[i].TX_CURR_30, null, PerformingArea.TX_CURR_30);
                        DataRows[1].PerformanceScorings[i] = PerformanceScore;
                    }
                    break;

                // Both data quality rows are numerator and denominator pairs and are flagged for a
                // summarized score.
                case DATA_QUALITY:
                    Headers[0] = "B. Data Quality";
                    DataRows = new[] {
                        new PerformanceDataRow
                        {
                            RowHeader = "1. Visit Data Quality",
                            HasSummarizedScore = true,
                            PerformanceScorings = new PerformanceScore[Data.Count]
                        },
                        new PerformanceDataRow
                        {
                            RowHeader = "2. TX CURR Data Quality",
                            HasSummarizedScore = true,
                            PerformanceScorings = new PerformanceScore[Data.Count]
                        }
                    };

                    // The local variable is reassigned to a new PerformanceScore for each row, so
                    // no two cells share one instance.
                    for (var i = 0; i < Data.Count; i++)
                    {
                        var PerformanceScore = new PerformanceScore(Data[i].VisitDataQuality_Num, Data[i].VisitDataQuality_Denom, PerformingArea.VISIT_DATA_QUALITY);
                        DataRows[0].PerformanceScorings[i] = PerformanceScore;
                        PerformanceScore = new PerformanceScore(Data[i].TX_CURR_DataQuality_Num, Data[i].TX_CURR_DataQuality_Denom, PerformingArea.TX_CURR_DATA_QUALITY);
                        DataRows[1].PerformanceScorings[i] = PerformanceScore;
                    }
                    break;

                // This category has five rows, and two of them can be switched off per record by
                // applicability flags on the data.
                case LINKAGE:
                    Headers[0] = "C. Linkage and Continuity of Treatment";
                    DataRows = new[] {
                        new PerformanceDataRow
                        {
                            RowHeader = "1. Same Day Initiation",
                            HasSummarizedScore = true,
                            PerformanceScorings = new PerformanceScore[Data.Count]
                        },
                        new PerformanceDataRow
                        {
                            RowHeader = "2. Early Retention",
                            HasSummarizedScore = true,
                            PerformanceScorings = new PerformanceScore[Data.Count]
                        },
                        new PerformanceDataRow
                        {
                            RowHeader = "3. Appointment adherence",
                            HasSummarizedScore = true,
                            PerformanceScorings = new PerformanceScore[Data.Count]
                        },
                        new PerformanceDataRow
                        {
                            RowHeader = "4. Recent retention",
                            HasSummarizedScore = true,
                            PerformanceScorings = new PerformanceScore[Data.Count]
                        },
                        new PerformanceDataRow
                        {
                            RowHeader = "5. 12-Month Retention",
                            HasSummarizedScore = true,
                            PerformanceScorings = new PerformanceScore[Data.Count]
                        }
                    };

                    // Only the same-day initiation and early retention scores check an
                    // applicability flag; the other three rows use whatever state the
                    // PerformanceScore constructor leaves.
                    for (var i = 0; i < Data.Count; i++)
                    {
                        var PerformanceScore = new PerformanceScore(Data[i].SDI_Num, Data[i].SDI_Denom, PerformingArea.SAME_DAY_INITIATION);
                        // The score object is still stored when the flag is false, so the slot is
                        // never left null; it is only marked as not applicable.
                        if (!Data[i].IsSDIApplicable)
                        {
                            PerformanceScore.isApplicable = false;
                        }
                        DataRows[0].PerformanceScorings[i] = PerformanceScore;
                        PerformanceScore = new PerformanceScore(Data[i].EarlyRetention_Num, Data[i].EarlyRetention_Denom, PerformingArea.EARLY_RETENTION);
                        if (!Data[i].IsEarlyRetentionApplicable)
                        {
                            PerformanceScore.isApplicable = false;
                        }
                        DataRows[1].PerformanceScorings[i] = PerformanceScore;
                        // Appointment adherence, recent retention and 12-month retention are taken
                        // as given, with no applicability check.
                        PerformanceScore = new PerformanceScore(Data[i].AppointmentAdherence_Num, Data[i].AppointmentAdherence_Denom, PerformingArea.APPOINTMENT_ADHERENCE);
                        DataRows[2].PerformanceScorings[i] = PerformanceScore;
                        PerformanceScore = new PerformanceScore(Data[i].RecentRetention_Num, Data[i].RecentRetention_Denom, PerformingArea.RECENT_RETENTION);
                        DataRows[3].PerformanceScorings[i] = PerformanceScore;
                        PerformanceScore = new PerformanceScore(Data[i]._12moRet_Num, Data[i]._12moRet_Denom, PerformingArea._12_MONTH_RETENTION);
                        DataRows[4].PerformanceScorings[i] = PerformanceScore;
                    }
                    break;

                // The RETENTION code produces the ARV and dispensing rows labelled below, not the
                // retention rows from the LINKAGE case.
                case RETENTION:
                    Headers[0] = "D. ARVs & Dispensing";
                    DataRows = new[] {
                        new PerformanceDataRow
                        {
                            RowHeader = "1. DTG uptake",
                            HasSummarizedScore = true,
                            PerformanceScorings = new PerformanceScore[Data.Count]
                        },
                        new PerformanceDataRow
                        {
                            RowHeader = "2. Pediatric ART",
                            HasSummarizedScore = true,
                            PerformanceScorings = new PerformanceScore[Data.Count]
                        },
                        new PerformanceDataRow
                        {
                            RowHeader = "3. 3+ month dispensing",
                            HasSummarizedScore = true,
                            PerformanceScorings = new PerformanceScore[Data.Count]
                        },
                        new PerformanceDataRow
                        {
                            RowHeader = "4. 6-month dispensing",
                            HasSummarizedScore = true,
                            PerformanceScorings = new PerformanceScore[Data.Count]
                        }
                    };

                    // Each of the four rows maps directly to one numerator and denominator pair,
                    // with no applicability handling.
                    for (var i = 0; i < Data.Count; i++)
                    {
                        var PerformanceScore = new PerformanceScore(Data[i].DTGUptake_Num, Data[i].DTGUptake_Denom, PerformingArea.DTG_UPTAKE);
                        DataRows[0].PerformanceScorings[i] = PerformanceScore;
                        PerformanceScore = new PerformanceScore(Data[i].PediatricART_Num, Data[i].PediatricART_Denom, PerformingArea.PEDIATRIC_ART);
                        DataRows[1].PerformanceScorings[i] = PerformanceScore;
                        PerformanceScore = new PerformanceScore(Data[i]._3MMD_Num, Data[i]._3MMD_Denom, PerformingArea._3MMD);
                        DataRows[2].PerformanceScorings[i] = PerformanceScore;
                        PerformanceScore = new PerformanceScore(Data[i]._6MMD_Num, Data[i]._6MMD_Denom, PerformingArea._6MMD);
                        DataRows[3].PerformanceScorings[i] = PerformanceScore;
                    }
                    break;

                // Both infant diagnosis rows can be marked not applicable for each record on its
                // own.
                case EARLY_INFANT_DIAGNOSIS:
                    Headers[0] = "E. Early Infant Diagnosis";
                    DataRows = new[] {
                        new PerformanceDataRow
                        {
                            RowHeader = "1. EID 2 Months",
                            HasSummarizedScore = true,
                            PerformanceScorings = new PerformanceScore[Data.Count]
                        },
                        new PerformanceDataRow
                        {
                            RowHeader = "2. EID 12 Months",
                            HasSummarizedScore = true,
                            PerformanceScorings = new PerformanceScore[Data.Count]
                        }
                    };

                    // A record can be marked not applicable for the 2-month row and still
                    // applicable for the 12-month row, because each flag is checked separately.
                    for (var i = 0; i < Data.Count; i++)
                    {
                        var PerformanceScore = new PerformanceScore(Data[i].EID2Months_Num, Data[i].EID2Months_Denom, PerformingArea.EID_2_MONTHS);
                        // A false flag overrides applicability after construction; a true flag
                        // leaves the constructor's result unchanged.
                        if (!Data[i].IsEID2MonthsApplicable) PerformanceScore.isApplicable = false;
                        DataRows[0].PerformanceScorings[i] = PerformanceScore;
                        PerformanceScore = new PerformanceScore(Data[i].EID12Months_Num, Data[i].EID12Months_Denom, PerformingArea.EID_12_MONTHS);
                        if (!Data[i].IsEID12MonthsApplicable) PerformanceScore.isApplicable = false;
                        DataRows[1].PerformanceScorings[i] = PerformanceScore;
                    }
                    break;

                // A single-row category, so DataRows has length one and only index 0 is filled.
                case MORTALITY:
                    Headers[0] = "E. Mortality";
                    DataRows = new[] {
                        new PerformanceDataRow
                        {
                            RowHeader = "1. TPT Achievement",
                            HasSummarizedScore = true,
                            PerformanceScorings = new PerformanceScore[Data.Count]
                        }
                    };

                    // The IPT numerator and denominator fields fill the row labelled as TPT
                    // achievement.
                    for (var i = 0; i < Data.Count; i++)
                    {
                        var PerformanceScore = new PerformanceScore(Data[i].IPT_Num, Data[i].IPT_Denom, PerformingArea.IPT_ACHIEVEMENT);
                        DataRows[0].PerformanceScorings[i] = PerformanceScore;
                    }
                    break;

                // Coverage and suppression are both numerator and denominator ratios and are
                // flagged for a summarized score.
                case VIRAL_LOAD:
                    Headers[0] = "F. Viral Load";
                    DataRows = new[] {
                        new PerformanceDataRow
                        {
                            RowHeader = "1. Viral load coverage",
                            HasSummarizedScore = true,
                            PerformanceScorings = new PerformanceScore[Data.Count]
                        },
                        new PerformanceDataRow
                        {
                            RowHeader = "2. Viral load suppression",
                            HasSummarizedScore = true,
                            PerformanceScorings = new PerformanceScore[Data.Count]
                        }
                    };

                    // As in the other cases, index i of both rows comes from the same record,
                    // which keeps coverage and suppression aligned for each column.
                    for (var i = 0; i < Data.Count; i++)
                    {
                        var PerformanceScore = new PerformanceScore(Data[i].VLCoverage_Num, Data[i].VLCoverage_Denom, PerformingArea.VIRAL_LOAD_COVERAGE);
                        DataRows[0].PerformanceScorings[i] = PerformanceScore;
                        PerformanceScore = new PerformanceScore(Data[i].VLSuppression_Num, Data[i].VLSuppression_Denom, PerformingArea.VIRAL_LOAD_SUPPRESSION);
                        DataRows[1].PerformanceScorings[i] = PerformanceScore;
                    }
                    break;

                // Reached for any category outside 1 to 7. Headers has already been assigned by
                // then, but the exception escapes the constructor, so no object is ever returned.
                default:
                    throw new System.NotImplementedException();
            }
        }
    }
}
