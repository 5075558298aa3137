/*
 * Models a reporting period as a period type plus a start and end date, stored under a unique
 * index on those three columns. Setting the type or either date rebuilds the long and short
 * display texts right away and raises change notifications. The DHIS2 period code is instead
 * rebuilt on every read. Static Create overloads derive the missing start or end date from the
 * other date and the type's name. The GetPeriod helpers look up a monthly period in the database
 * context, inserting and saving it when it is absent. A small results class links task results to
 * one period by foreign key.
 */
using DataModels.Databases;
using DataModels.Validations;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Linq;
using System.Runtime.Serialization;

namespace DataModels.Models.Reporting
{
    [DataContract]
    public class Period : IdentityModelBase, IPeriod
    {
        /// <summary>
        /// Shared by the three Index attributes below. Orders 0, 1 and 2 make one composite unique
        /// index, so no two rows can share the same type, start and end.
        /// </summary>
        private const string IX_PERIOD_TYPE_ID_START_DATE_END_DATE = "IX_PeriodTypeId_StartDate_EndDate";

        /// <summary>
        /// Set only by PrepareDescription, so it stays null until a type or date setter first runs.
        /// ToString on a new, untouched Period therefore returns null.
        /// </summary>
        private string _Description;
        /// <summary>
        /// Cache field only: the Dhis2Format getter rebuilds it on every read.
        /// </summary>
        private string _Dhis2Format;
        private int _PeriodTypeId;
        private DateTime _StartDate;
        private DateTime _EndDate;
        private PeriodType _PeriodType;

        [DataMember]
        [Index(IX_PERIOD_TYPE_ID_START_DATE_END_DATE, Order = 0, IsUnique = true)]
        public int PeriodTypeId
        {
            get
            {
                return _PeriodTypeId;
            }
            set
            {
                // The equality guard skips the notification and the text rebuild when the same
                // value is assigned again. The texts are chosen by PeriodType.Name, so changing
                // only this id rebuilds them with the old navigation object.
                if (_PeriodTypeId != value)
                {
                    _PeriodTypeId = value;
                    OnPropertyChanged("PeriodTypeId");
                    PrepareDescription();
                    PrepareShortDescription();
                }
            }
        }

        [DataMember]
        [Index(IX_PERIOD_TYPE_ID_START_DATE_END_DATE, Order = 1, IsUnique = true)]
        [LessThan("EndDate")]
        public DateTime StartDate
        {
            get
            {
                return _StartDate;
            }
            set
            {
                if (_StartDate != value)
                {
                    // Both texts read both dates, so setting one date before the other first
                    // builds interim texts from the other's old value (DateTime.MinValue on a new
                    // object). They settle once both dates are set.
                    _StartDate = value;
                    OnPropertyChanged("StartDate");
                    PrepareDescription();
                    PrepareShortDescription();
                }
            }
        }

        [DataMember]
        [Index(IX_PERIOD_TYPE_ID_START_DATE_END_DATE, Order = 2, IsUnique = true)]
        public DateTime EndDate
        {
            get
            {
                return _EndDate;
            }
            set
            {
                if (_EndDate != value)
                {
                    _EndDate = value;
                    OnPropertyChanged("EndDate");
                    PrepareDescription();
                    PrepareShortDescription();
                }
            }
        }

        [DataMember]
        [ForeignKey("PeriodTypeId")]
        public virtual PeriodType PeriodType
        {
            get
            {
                return _PeriodType;
            }
            // Unlike the other setters, this one has no equality check, so assigning the type
            // always rebuilds both texts.
            set
            {
                _PeriodType = value;
                PrepareDescription();
                PrepareShortDescription();
            }
        }

        /// <summary>
        /// Not mapped to a column; it is derived from the type and dates, and ToString returns it.
        /// </summary>
        [NotMapped]
        public string Description
        {
            get
            {
                return _Description;
            }
            
        }

        /// <summary>
        /// Same as Description except for MONTHLY, which uses the abbreviated month name (Feb 2017)
        /// rather than the full one (February 2017). Month names follow the current culture.
        /// </summary>
        [NotMapped]
        public string ShortDescription { get; private set; }

        /// <summary>
        /// Computed in the getter rather than in the setters, so it reflects the current type and
        /// start date. It is null for a missing type, WEEKLY, NINEMONTHLY, any unknown name, or a
        /// quarterly or six-monthly start outside the expected months.
        /// </summary>
        public string Dhis2Format {
            get {
                PrepareDhis2Format();
                return _Dhis2Format;
            }
        }



        public override string ToString()
        {
            return _Description;
        }

        /// <summary>
        /// Picks a text by PeriodType.Name: DAILY shows the start date and MONTHLY the start's
        /// month. YEARLY shows just the year when both dates share one (1 Jan 2017 to 31 Dec 2017
        /// gives 2017) and a month range otherwise (1 Jul 2016 to 30 Jun 2017 gives Jul 2016 - Jun
        /// 2017). Quarterly, six-monthly, nine-monthly and unknown names all get the month range.
        /// </summary>
        private void PrepareDescription()
        {
            if (this.PeriodType == null)
            {
                // Without a type there is no format to pick, so the text falls back to the base
                // class's ToString.
                _Description = base.ToString();
            }
            else
            {
                switch (this.PeriodType.Name)
                {
                    case "DAILY":
                        _Description = string.Format("{0:yyyy-MM-dd}", _StartDate);
                        break;
                    case "WEEKLY":
                        _Description = string.Format("{0:ddMMMyyyy} - {1:ddMMMyyyy}", _StartDate, _EndDate);
                        break;
                    case "MONTHLY":
                        _Description = string.Format("{0:MMMM yyyy}", _StartDate);
                        break;
                    case "YEARLY":
                        if (_StartDate.Year != _EndDate.Year)
                        {
                            _Description = string.Format("{0:MMM yyyy} - {1:MMM yyyy}", _StartDate, _EndDate);
                        }
                        else
                        {
                            _Description = string.Format("{0:yyyy}", _StartDate);
                        }
                        break;
                    case "QUARTERLY":
                    case "SIXMONTHLY":
                    case "NINEMONTHLY":
                    default:
                        _Description = string.Format("{0:MMM yyyy} - {1:MMM yyyy}", _StartDate, _EndDate);
                        break;
                }
            }

            OnPropertyChanged("Description");
        }

        /// <summary>
        /// Mirrors PrepareDescription branch for branch, so the two need to stay in step when a
        /// period type is added.
        /// </summary>
        private void PrepareShortDescription()
        {
            if (this.PeriodType == null)
            {
                this.ShortDescription = base.ToString();
            }
            else
            {
                switch (this.PeriodType.Name)
                {
                    case "DAILY":
                        this.ShortDescription = string.Format("{0:yyyy-MM-dd}", _StartDate);
                        break;
                    case "WEEKLY":
                        this.ShortDescription = string.Format("{0:ddMMMyyyy} - {1:ddMMMyyyy}", _StartDate, _EndDate);
                        break;
                    case "MONTHLY":
                        this.ShortDescription = string.Format("{0:MMM yyyy}", _StartDate);
                        break;
                    case "YEARLY":
                        if (_StartDate.Year != _EndDate.Year)
                        {
                            this.ShortDescription = string.Format("{0:MMM yyyy} - {1:MMM yyyy}", _StartDate, _EndDate);
                        }
                        else
                        {
                            this.ShortDescription = string.Format("{0:yyyy}", _StartDate);
                        }
                        break;
                    case "QUARTERLY":
                    case "SIXMONTHLY":
                    case "NINEMONTHLY":
                    default:
                        this.ShortDescription = string.Format("{0:MMM yyyy} - {1:MMM yyyy}", _StartDate, _EndDate);
                        break;
                }
            }

            OnPropertyChanged("ShortDescription");
        }

        private void PrepareDhis2Format()
        {
            _Dhis2Format = null;
            if (this.PeriodType == null)
            {
                _Dhis2Format = null;
            }
            else
            {
                switch (this.PeriodType.Name)
                {
                    case "DAILY":
                        _Dhis2Format = string.Format("{0:yyyyMMdd}", _StartDate);
                        break;
                    case "MONTHLY":
                        _Dhis2Format = string.Format("{0:yyyyMM}", _StartDate);
                        break;
                    case "YEARLY":
                        _Dhis2Format = string.Format("{0:yyyy}", _StartDate);
                        break;
                    case "QUARTERLY":
                        // Only a start in the first month of a calendar quarter gets a code; any
                        // other start month leaves the value null. Q and the digit are not date
                        // specifiers and are copied as they are, so a start of 1 Apr 2017 gives
                        // 2017Q2.
                        if(_StartDate.Month == 1) {
                            _Dhis2Format = string.Format("{0:yyyyQ1}", _StartDate);
                        }
                        if (_StartDate.Month == 4)
                        {
                            _Dhis2Format = string.Format("{0:yyyyQ2}", _StartDate);
                        }
                        if (_StartDate.Month == 7)
                        {
                            _Dhis2Format = string.Format("{0:yyyyQ3}", _StartDate);
                        }
                        if (_StartDate.Month == 10)
                        {
                            _Dhis2Format = string.Format("{0:yyyyQ4}", _StartDate);
                        }
                        break;
                    case "SIXMONTHLY":
                        // Six-monthly codes exist only for starts in January (S1) or July (S2), so
                        // 1 Jul 2017 gives 2017S2. Other start months give null.
                        if (_StartDate.Month == 1)
                        {
                            _Dhis2Format = string.Format("{0:yyyyS1}", _StartDate);
                        }
                        if (_StartDate.Month == 7)
                        {
                            _Dhis2Format = string.Format("{0:yyyyS2}", _StartDate);
                        }
                        break;
                    case "NINEMONTHLY":
                    default:
                        _Dhis2Format = null;
                        break;
                }
            }

            OnPropertyChanged("Description");
        }

        /// <summary>
        /// Builds an unsaved Period from a start date and derives the end from the type name.
        /// Sub-day types end one millisecond before the next period would start. Calendar types end
        /// on the day before it, keeping the start's time of day. A null type throws
        /// ArgumentNullException and an unknown name throws NotImplementedException.
        /// </summary>
        public static Period Create(DateTime startDate, PeriodType periodType)
        {
            if (periodType == null)
            {
                throw new ArgumentNullException();
            }

            // PeriodType is assigned first in the initializer, so setting StartDate already
            // formats with the type's rules.
            var period = new Period
            {
                PeriodType = periodType,
                StartDate = startDate
            };

            switch (periodType.Name)
            {
                case "SECONDLY":
                    // Stepping back 1 ms and then forward one span leaves the end 1 ms short of
                    // the next start: 10:00:00.000 gives 10:00:00.999.
                    period.EndDate = startDate.AddMilliseconds(-1).AddMilliseconds(1000);
                    break;
                case "MINUTELY":
                    period.EndDate = startDate.AddMilliseconds(-1).AddMinutes(1);
                    break;
                case "HOURLY":
                    period.EndDate = startDate.AddMilliseconds(-1).AddHours(1);
                    break;
                case "DAILY":
                    // A start at midnight on 5 Mar gives an end of 23:59:59.999 on 5 Mar.
                    period.EndDate = startDate.AddMilliseconds(-1).AddDays(1);
                    break;
                // The calendar types end one day before the next start, giving an end date at
                // midnight.
                case "WEEKLY":
                    // A start of 2 Jan 2017 gives 1 Jan, then 8 Jan 2017, seven days counted
                    // inclusively.
                    period.EndDate = startDate.AddDays(-1).AddDays(7);
                    break;
                case "MONTHLY":
                    // Stepping back one day after AddMonths gives the last day of the month. For
                    // example, a start of 1 Feb 2017 gives 1 Mar minus one day, which is 28 Feb 2017.
                    period.EndDate = startDate.AddMonths(1).AddDays(-1);
                    break;
                case "QUARTERLY":
                    // Uses the same last-day rule as MONTHLY over three months: 1 Apr 2017 gives 1
                    // Jul minus one day, which is 30 Jun 2017.
                    period.EndDate = startDate.AddMonths(3).AddDays(-1);
                    break;
                case "SIXMONTHLY":
                    period.EndDate = startDate.AddMonths(6).AddDays(-1);
                    break;
                case "NINEMONTHLY":
                    period.EndDate = startDate.AddMonths(9).AddDays(-1);
                    break;
                case "YEARLY":
                    // The day is subtracted before the year is added, so 1 Jan 2017 gives 31 Dec
                    // 2016 and then 31 Dec 2017.
                    period.EndDate = startDate.AddDays(-1).AddYears(1);
                    break;
                default:
                    throw new NotImplementedException();
            }

            return period;
        }

        /// <summary>
        /// Reverse of the start-based overload; the parameter order tells the two apart. The start
        /// is found by stepping one unit past the end and back one period. NINEMONTHLY has no case
        /// here, so it and unknown names throw NotImplementedException.
        /// </summary>
        public static Period Create(PeriodType periodType, DateTime endDate)
        {
            if (periodType == null)
            {
                throw new ArgumentNullException();
            }

            var period = new Period
            {
                PeriodType = periodType,
                EndDate = endDate
            };

            switch (periodType.Name)
            {
                case "SECONDLY":
                    period.StartDate = endDate.AddMilliseconds(1).AddMilliseconds(-1000);
                    break;
                case "MINUTELY":
                    period.StartDate = endDate.AddMilliseconds(1).AddMinutes(-1);
                    break;
                case "HOURLY":
                    period.StartDate = endDate.AddMilliseconds(1).AddHours(-1);
                    break;
                case "DAILY":
                    // An end of 23:59:59.999 on 5 Mar plus 1 ms is midnight on 6 Mar, and minus
                    // one day gives midnight on 5 Mar.
                    period.StartDate = endDate.AddMilliseconds(1).AddDays(-1);
                    break;
                case "WEEKLY":
                    period.StartDate = endDate.AddDays(1).AddDays(-7);
                    break;
                case "MONTHLY":
                    // An end of 28 Feb 2017 gives 1 Mar, then 1 Feb 2017.
                    period.StartDate = endDate.AddDays(1).AddMonths(-1);
                    break;
                case "QUARTERLY":
                    period.StartDate = endDate.AddDays(1).AddMonths(-3);
                    break;
                case "SIXMONTHLY":
                    period.StartDate = endDate.AddDays(1).AddMonths(-6);
                    break;
                case "YEARLY":
                    period.StartDate = endDate.AddDays(1).AddYears(-1);
                    break;
                default:
                    throw new NotImplementedException();
            }

            return period;
        }

        /// <summary>
        /// The true flag turns any call to this overload into a compile error. It accepts only
        /// MONTHLY with a start on day 1, and builds the end by parsing the year, month and month
        /// length. So 1 Feb 2017 ends at midnight on 28 Feb 2017. Its PeriodType is a new object
        /// that holds just the name.
        /// </summary>
        [Obsolete("Use another overload method", true)]
        public static Period Create(DateTime startDate, string periodType)
        {
            if (periodType != "MONTHLY")
            {
                throw new ArgumentException();
            }

            if (startDate.Day != 1)
            {
                throw new ArgumentException();
            }

            DateTime endDate = DateTime.Parse(string.Format("{0:yyyy-MM}-{1}", startDate, DateTime.DaysInMonth(startDate.Year, startDate.Month)));
            
            return new Period
            {
                StartDate = startDate,
                EndDate = endDate,
                PeriodType = new PeriodType
                {
                    Name = periodType
                }
            };
        }

        /// <summary>
        /// Looks up a monthly period by exact start and end, time of day included. SingleOrDefault
        /// throws if more than one row matches. When none matches, a new row gets the MONTHLY type
        /// (Single throws unless exactly one exists) and is added and saved at once, so this call
        /// can write to the database.
        /// </summary>
        public static Period GetPeriod(DateTime startDate, DateTime endDate, DACDbContext db)
        {
            Period period = db.Periods.Include(p => p.PeriodType)
                                          .Where(p => p.PeriodType.Name == "MONTHLY")
                                          .Where(p => p.StartDate == startDate)
                                          .Where(p => p.EndDate == endDate)
                                          .SingleOrDefault();

            if (period == null)
            {
                period = new Period()
                {
                    StartDate = startDate,
                    EndDate = endDate,
                    PeriodType = db.PeriodTypes.Where(t => t.Name == "MONTHLY").Single()
                };

                db.Periods.Add(period);
                db.SaveChanges();
            }

            return period;
        }

        /// <summary>
        /// Parses text such as Jan 2017 into the first and last day of that month and passes them
        /// to the date-based GetPeriod, which may insert the period.
        /// </summary>
        public static Period GetPeriod(string monthShortDescription, DACDbContext db)
        {
            //Jan 2017
            if (string.IsNullOrWhiteSpace(monthShortDescription))
            {
                return null;
            }

            // Reads fixed positions: three month letters at 0 and a four-digit year at 4. Input
            // shorter than eight characters makes Substring throw ArgumentOutOfRangeException.
            string monthString = monthShortDescription.Substring(0, 3);
            string yearString = monthShortDescription.Substring(4, 4);
            if (string.IsNullOrWhiteSpace(monthString))
            {
                return null;
            }
            if (string.IsNullOrWhiteSpace(yearString))
            {
                return null;
            }
            

            // Month names are matched without regard to case. A name not in the list leaves month
            // at 0, and the date parse below then throws.
            int month = 0;
            if (monthString.Equals("Jan", StringComparison.InvariantCultureIgnoreCase))
            {
                month = 1;
            }
            else if(monthString.Equals("Feb", StringComparison.InvariantCultureIgnoreCase))
            {
                month = 2;
            }
            else if (monthString.Equals("Mar", StringComparison.InvariantCultureIgnoreCase))
            {
                month = 3;
            }
            else if (monthString.Equals("Apr", StringComparison.InvariantCultureIgnoreCase))
            {
                month = 4;
            }
            else if (monthString.Equals("May", StringComparison.InvariantCultureIgnoreCase))
            {
                month = 5;
            }
            else if (monthString.Equals("Jun", StringComparison.InvariantCultureIgnoreCase))
            {
                month = 6;
            }
            else if (monthString.Equals("Jul", StringComparison.InvariantCultureIgnoreCase))
            {
                month = 7;
            }
            else if (monthString.Equals("Aug", StringComparison.InvariantCultureIgnoreCase))
            {
                month = 8;
            }
            else if (monthString.Equals("Sep", StringComparison.InvariantCultureIgnoreCase))
            {
                month = 9;
            }
            else if (monthString.Equals("Oct", StringComparison.InvariantCultureIgnoreCase))
            {
                month = 10;
            }
            else if (monthString.Equals("Nov", StringComparison.InvariantCultureIgnoreCase))
            {
                month = 11;
            }
            else if (monthString.Equals("Dec", StringComparison.InvariantCultureIgnoreCase))
            {
                month = 12;
            }

            // For Feb 2016 this gives year 2016 and month 2, a start of 2016-2-01, 29 days, and an
            // end of 2016-2-29, both at midnight. A non-numeric year makes int.Parse throw
            // FormatException.
            int year = int.Parse(yearString);
            DateTime startDate = DateTime.Parse(string.Format("{0}-{1}-01", year, month));
            int daysInMonth = DateTime.DaysInMonth(year, month);
            DateTime endDate = DateTime.Parse(string.Format("{0}-{1}-{2}", year, month, daysInMonth));

            return GetPeriod(startDate, endDate, db);
        }
    }

    /// <summary>
    /// Task results tied to one reporting period through the PeriodId foreign key.
    /// </summary>
    [DataContract]
	public class PeriodicTaskResults : TaskResultsBase
	{
		[DataMember]
		[ForeignKey("Period")]
		public int PeriodId { get; set; }
		public virtual Period Period { get; set; }
	}
}
