/*
 * Turns a numerator and a denominator for one performing area into a ratio, a score and a
 * traffic-light colour, all fixed once in the constructor. The constructor stores the inputs and
 * calls PreparePerformanceScore. That method computes the ratio, takes the area's maximum score
 * from the constants, and compares the ratio with two cut-offs for that area. Below the first
 * gives 0 and red, below the second gives half the maximum and yellow, and anything else gives the
 * full maximum and green. Four areas can instead be marked not applicable, which gives no score
 * and gray. BColor and ToString expose the result for display.
 */
using iTextSharp.text;
using System;
using System.Drawing;

namespace UIComponents.HelperClasses.CQI
{
    public class PerformanceScore
    {
        /// <summary>
        /// Colours that the score bands assign to BackgroundColor: red for the lowest band, yellow
        /// for the middle, green for the top, and gray for an area marked not applicable.
        /// </summary>
        public static readonly BaseColor RED = BaseColor.Red;
        public static readonly BaseColor YELLOW = BaseColor.Yellow;
        public static readonly BaseColor GREEN = BaseColor.Green;
        public static readonly BaseColor GRAY = BaseColor.LightGray;
        /// <summary>
        /// Score given to any ratio below an area's lower cut-off.
        /// </summary>
        private const int MIN_SCORE = 0;
        /// <summary>
        /// Maximum scores per performing area; each case of the switch copies its constant into
        /// Max, and the middle band scores Max / 2, so the values 4 and 8 give middle scores of 2
        /// and 4.
        /// </summary>
        public const int MAX_SCORE_VISIT_DATA_QUALITY = 4;
        private const int MAX_SCORE_TX_CURR_DATA_QUALITY = 4;
        public const int MAX_SCORE_SAME_DAY_INITIATION = 4;
        public const int MAX_SCORE_EARLY_RETENTION = 8;
        public const int MAX_SCORE_3MMD = 8;
        public const int MAX_SCORE_6MMD = 8;
        public const int MAX_SCORE_APPOINTMENT_ADHERENCE = 8;
        public const int MAX_SCORE_RECENT_RETENTION = 8;
        public const int MAX_SCORE_DTG_UPTAKE = 4;
        public const int MAX_SCORE_PEDIATRIC_ART = 4;
        public const int MAX_SCORE_IPT_ACHIEVEMENT = 4;
        public const int MAX_SCORE_VIRAL_LOAD_COVERAGE = 8;
        public const int MAX_SCORE_VIRAL_LOAD_SUPPRESSION = 8;
        public const int MAX_SCORE_EID_2_MONTHS = 8;
        public const int MAX_SCORE_EID_12_MONTHS = 8;
        public const int MAX_12_MONTH_RETENTION = 4;
        /// <summary>
        /// Score for the area: 0, Max / 2 or Max, or null when the area is not applicable or no
        /// denominator was given; it is only set during construction.
        /// </summary>
        public int? Value { get; private set; }
        /// <summary>
        /// Set from the area's constant during construction and left null when Denom is null; it
        /// stays publicly settable, but assigning it later does not recompute Value or the colour.
        /// </summary>
        public int? Max { get; set; }

        /// <summary>
        /// Defaults to true and can be set; the scoring in PreparePerformanceScore reads the
        /// constructor argument, not this property.
        /// </summary>
        public bool isApplicable { get; set; } = true;
        public BaseColor BackgroundColor { get; private set; }
        /// <summary>
        /// BackgroundColor converted to a System.Drawing.Color through its packed ARGB integer, so
        /// the same colour is available where System.Drawing types are needed.
        /// </summary>
        public Color BColor
        {
            get
            {
                // BackgroundColor is null when no denominator was given, because scoring returns
                // before a colour is chosen; such scores come out red here.
                BaseColor color = BackgroundColor ?? RED;
                return Color.FromArgb(color.ToArgb());
            }
        }
        /// <summary>
        /// Num / Denom. It is 0 when Denom is 0 or only Num is missing, and null when Denom is
        /// null. It is not clamped, so a ratio above 1 is kept and scores green.
        /// </summary>
        public double? Ratio { get; private set; }
        public PerformingArea PerformingArea { get; private set; }
        public double? Num { get; private set; }
        public double? Denom { get; private set; }

        /// <summary>
        /// A null denom leaves the score empty rather than failing: Ratio, Value, Max and
        /// BackgroundColor all stay null. The isApplicable argument only affects
        /// SAME_DAY_INITIATION, EARLY_RETENTION, EID_2_MONTHS and EID_12_MONTHS.
        /// </summary>
        public PerformanceScore(double? num, double? denom, PerformingArea performingArea, bool isApplicable = true)
        {
            this.Num = num;
            this.Denom = denom;
            this.PerformingArea = performingArea;
            PreparePerformanceScore(isApplicable);
        }

        /// <summary>
        /// Works out the ratio first and only then scores it, because every area's bands compare
        /// that single ratio against fixed fractions.
        /// </summary>
        private void PreparePerformanceScore(bool isApplicable)
        {
            double ratio;

            if (Denom != null && Num != null)
            {
                // A Denom of 0 maps to a ratio of 0 instead of dividing, which avoids infinity or
                // NaN from double division; for example, 5 / 0 gives ratio 0 and lands in the
                // lowest band unless the area is not applicable.
                if (Denom == 0)
                    ratio = 0d;
                else
                    ratio = ((double)Num) / ((double)Denom);
            }
            else if (Denom != null)
            {
                // A missing numerator with a known denominator counts as nothing achieved; for
                // example, null / 40 scores 0 and red, unless the area is marked not applicable.
                ratio = 0;
            }
            else
            {
                // Without a denominator there is nothing to score. The method returns before the
                // switch, so Value, Max and BackgroundColor stay null, and even an unlisted area
                // does not throw.
                this.Ratio = null;
                return;
            }
            
            // Each case sets Max, then tests the ratio against a lower and an upper cut-off using
            // strict less-than, so a ratio exactly on a cut-off falls into the higher band.
            switch (PerformingArea)
            {
                case PerformingArea.VISIT_DATA_QUALITY:
                    Max = MAX_SCORE_VISIT_DATA_QUALITY;
                    // Example: Num 85 and Denom 100 give a ratio of 0.85, which is not below 0.8
                    // but is below 0.90, so Value becomes 4 / 2 = 2 and the colour is yellow; Num
                    // 90 reaches green with Value 4.
                    if (ratio < 0.8)
                    {
                        Value = MIN_SCORE;
                        BackgroundColor = RED;
                    }else if (ratio < 0.90)
                    {
                        // Max is an int?, so this is integer division on a nullable int; with the
                        // maxima used here it divides exactly, 4 / 2 = 2 and 8 / 2 = 4.
                        Value = Max / 2;
                        BackgroundColor = YELLOW;
                    }
                    else
                    {
                        Value = Max;
                        BackgroundColor = GREEN;
                    }
                break;
                case PerformingArea.TX_CURR_DATA_QUALITY:
                    Max = MAX_SCORE_TX_CURR_DATA_QUALITY;
                    // Green here needs a ratio of at least 1, so Num must reach or exceed Denom;
                    // Num 99 and Denom 100 give 0.99, which is yellow with Value 2, and anything
                    // lower is red.
                    if (ratio < 0.99)
                    {
                        Value = MIN_SCORE;
                        BackgroundColor = RED;
                    }else if (ratio < 1)
                    {
                        Value = Max / 2;
                        BackgroundColor = YELLOW;
                    }
                    else
                    {
                        Value = Max;
                        BackgroundColor = GREEN;
                    }
                    break;
                case PerformingArea.SAME_DAY_INITIATION:
                    Max = MAX_SCORE_SAME_DAY_INITIATION;
                    // Applicability is checked before the ratio, so a not-applicable area is gray
                    // with a null Value whatever Num and Denom are, while Max is still set to 4.
                    if (!isApplicable)
                    {
                        Value = null;
                        BackgroundColor = GRAY;
                    }
                    else if (ratio < 0.98)
                    {
                        Value = MIN_SCORE;
                        BackgroundColor = RED;
                    }else if (ratio < 0.995)
                    {
                        Value = Max / 2;
                        BackgroundColor = YELLOW;
                    }
                    else
                    {
                        Value = Max;
                        BackgroundColor = GREEN;
                    }
                break;
                case PerformingArea.EARLY_RETENTION:
                    Max = MAX_SCORE_EARLY_RETENTION;
                    if (!isApplicable)
                    {
                        Value = null;
                        BackgroundColor = GRAY;
                    }
                    else if (ratio < 0.99)
                    {
                        Value = MIN_SCORE;
                        BackgroundColor = RED;
                    }else if (ratio < 0.995)
                    {
                        Value = Max / 2;
                        BackgroundColor = YELLOW;
                    }
                    else
                    {
                        Value = Max;
                        BackgroundColor = GREEN;
                    }
                    break;
                case PerformingArea._3MMD:
                    Max = MAX_SCORE_3MMD;
                    // A ratio below 0.95 is red with 0, below 0.97 is yellow with 4, and anything
                    // else is green with 8; for example, Num 96 and Denom 100 give 0.96 and Value
                    // 4.
                    if (ratio < 0.95)
                    {
                        Value = MIN_SCORE;
                        BackgroundColor = RED;
                    }
                    else if (ratio < 0.97)
                    {
                        Value = Max / 2;
                        BackgroundColor = YELLOW;
                    }
                    else
                    {
                        Value = Max;
                        BackgroundColor = GREEN;
                    }
                    break;
                case PerformingArea._6MMD:
                    Max = MAX_SCORE_6MMD;
                    if (ratio < 0.95)
                    {
                        Value = MIN_SCORE;
                        BackgroundColor = RED;
                    }
                    else if (ratio < 0.97)
                    {
                        Value = Max / 2;
                        BackgroundColor = YELLOW;
                    }
                    else
                    {
                        Value = Max;
                        BackgroundColor = GREEN;
                    }
                    break;
                case PerformingArea.APPOINTMENT_ADHERENCE:
                    Max = MAX_SCORE_APPOINTMENT_ADHERENCE;
                    if (ratio < 0.98)
                    {
                        Value = MIN_SCORE;
                        BackgroundColor = RED;
                    }else if (ratio < 0.99)
                    {
                        Value = Max / 2;
                        BackgroundColor = YELLOW;
                    }
                    else
                    {
                        Value = Max;
                        BackgroundColor = GREEN;
                    }
                    break;
                case PerformingArea.RECENT_RETENTION:
                    Max = MAX_SCORE_RECENT_RETENTION;
                    if (ratio < 0.98)
                    {
                        Value = MIN_SCORE;
                        BackgroundColor = RED;
                    }else if (ratio < 0.99)
                    {
                        Value = Max / 2;
                        BackgroundColor = YELLOW;
                    }
                    else
                    {
                        Value = Max;
                        BackgroundColor = GREEN;
                    }
                    break;
                case PerformingArea.DTG_UPTAKE:
                    Max = MAX_SCORE_DTG_UPTAKE;
                    if (ratio < 0.98)
                    {
                        Value = MIN_SCORE;
                        BackgroundColor = RED;
                    }else if (ratio < 0.99)
                    {
                        Value = Max / 2;
                        BackgroundColor = YELLOW;
                    }
                    else
                    {
                        Value = Max;
                        BackgroundColor = GREEN;
                    }
                    break;
                case PerformingArea.PEDIATRIC_ART:
                    Max = MAX_SCORE_PEDIATRIC_ART;
                    if (ratio < 0.98)
                    {
                        Value = MIN_SCORE;
                        BackgroundColor = RED;
                    }else if (ratio < 0.99)
                    {
                        Value = Max / 2;
                        BackgroundColor = YELLOW;
                    }
                    else
                    {
                        Value = Max;
                        BackgroundColor = GREEN;
                    }
                    break;
                case PerformingArea.IPT_ACHIEVEMENT:
                    Max = MAX_SCORE_IPT_ACHIEVEMENT;
                    if (ratio < 0.98)
                    {
                        Value = MIN_SCORE;
                        BackgroundColor = RED;
                    }else if (ratio < 0.99)
                    {
                        Value = Max / 2;
                        BackgroundColor = YELLOW;
                    }
                    else
                    {
                        Value = Max;
                        BackgroundColor = GREEN;
                    }
                    break;
                case PerformingArea.VIRAL_LOAD_COVERAGE:
                    Max = MAX_SCORE_VIRAL_LOAD_COVERAGE;
                    // Example: Num 46 and Denom 50 give 0.92, which is at least 0.9 but below
                    // 0.95, so Value is 8 / 2 = 4 and the colour is yellow.
                    if (ratio < 0.9)
                    {
                        Value = MIN_SCORE;
                        BackgroundColor = RED;
                    }else if (ratio < 0.95)
                    {
                        Value = Max / 2;
                        BackgroundColor = YELLOW;
                    }
                    else
                    {
                        Value = Max;
                        BackgroundColor = GREEN;
                    }
                    break;
                case PerformingArea.VIRAL_LOAD_SUPPRESSION:
                    Max = MAX_SCORE_VIRAL_LOAD_SUPPRESSION;
                    if (ratio < 0.97)
                    {
                        Value = MIN_SCORE;
                        BackgroundColor = RED;
                    }else if (ratio < 0.98)
                    {
                        Value = Max / 2;
                        BackgroundColor = YELLOW;
                    }
                    else
                    {
                        Value = Max;
                        BackgroundColor = GREEN;
                    }
                    break;
                case PerformingArea.EID_2_MONTHS:
                    Max = MAX_SCORE_EID_2_MONTHS;
                    // Not-applicable handling works as it does for same-day initiation. When
                    // applicable, the cut-offs are 0.95 and 0.98, so Num 97 and Denom 100 score 4
                    // and yellow.
                    if (!isApplicable)
                    {
                        Value = null;
                        BackgroundColor = GRAY;
                    }
                    else if (ratio < 0.95)
                    {
                        Value = MIN_SCORE;
                        BackgroundColor = RED;
                    }
                    else if (ratio < 0.98)
                    {
                        Value = Max / 2;
                        BackgroundColor = YELLOW;
                    }
                    else
                    {
                        Value = Max;
                        BackgroundColor = GREEN;
                    }
                    break;
                case PerformingArea.EID_12_MONTHS:
                    Max = MAX_SCORE_EID_12_MONTHS;
                    if (!isApplicable)
                    {
                        Value = null;
                        BackgroundColor = GRAY;
                    }
                    else if (ratio < 0.95)
                    {
                        Value = MIN_SCORE;
                        BackgroundColor = RED;
                    }
                    else if (ratio < 0.98)
                    {
                        Value = Max / 2;
                        BackgroundColor = YELLOW;
                    }
                    else
                    {
                        Value = Max;
                        BackgroundColor = GREEN;
                    }
                    break;
                case PerformingArea._12_MONTH_RETENTION:
                    // The maximum here is 4, so these bands score 0, 2 and 4 even though the
                    // cut-offs match those of 3MMD.
                    Max = MAX_12_MONTH_RETENTION;
                    if (ratio < 0.95)
                    {
                        Value = MIN_SCORE;
                        BackgroundColor = RED;
                    }
                    else if (ratio < 0.97)
                    {
                        Value = Max / 2;
                        BackgroundColor = YELLOW;
                    }
                    else
                    {
                        Value = Max;
                        BackgroundColor = GREEN;
                    }
                    break;
                // Any performing area not listed above throws, but only when Denom is non-null,
                // because a null Denom returns earlier; the exception escapes the constructor, so
                // no object is created.
                default: throw new NotImplementedException();
            }

            // Ratio is assigned only after the switch has set Max, Value and BackgroundColor
            // without throwing.
            Ratio = ratio;
        }

        /// <summary>
        /// Gives two lines when a denominator exists: the ratio as a percentage with one decimal
        /// place, then the raw fraction. For example, Num 45 and Denom 50 give 90.0% and then 45/50
        /// under en-US culture, since both formats follow the current culture.
        /// </summary>
        public override string ToString()
        {
            if (Denom != null)
            {
                // A null Num formats as empty text, so null / 40 shows 0.0% followed by /40.
                return String.Format("{0:P1}", Ratio) + Environment.NewLine + String.Format("{0}/{1}", Num, Denom);
            }
            else
            {
                // Without a denominator only Num is shown, which is empty text when Num is also
                // null.
                return String.Format("{0}", Num);
            }
        }
    }
}
