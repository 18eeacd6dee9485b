using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Expressions.DurationNS
{
    /// <summary>
    /// A duration kept as separate calendar and clock fields, parsed from and written back to an
    /// ISO 8601 duration string such as "P1Y2M10DT2H30M".
    /// </summary>
    [Serializable]
    public class Duration
    {
        public int Years { get; set; }
        public int Months { get; set; }
        public int Weeks { get; set; }
        public int Days { get; set; }
        
        public int Hours { get; set; }
        public int Minutes { get; set; }
        public int Seconds { get; set; }

        /// <summary>
        /// Not set by any constructor, so it stays 0 after parsing or copying.
        /// </summary>
        public int OnlyDays { get; set; }
        public Duration()
        {
            Years = 0;
            Months = 0;
            Weeks = 0;
            Days = 0;
            Hours = 0;
            Minutes = 0;
            Seconds = 0;
        }
        /// <summary>
        /// A null source leaves every field at 0 instead of throwing.
        /// </summary>
        public Duration(Duration copy)
        {
            if (copy == null) return;
            Years = copy.Years;
            Months = copy.Months;
            Weeks = copy.Weeks;
            Days = copy.Days;
            Hours = copy.Hours;
            Minutes = copy.Minutes;
            Seconds = copy.Seconds;
        }

        /// <summary>
        /// Any format error from parsing is discarded; a string that fails partway keeps the fields
        /// already read before the failing letter.
        /// </summary>
        public Duration(string s)
        {
            FormatException error;
            Duration t = new Duration(s, out error);

            this.Years = t.Years;
            this.Months = t.Months;
            this.Weeks = t.Weeks;
            this.Days = t.Days;
            this.Hours = t.Hours;
            this.Minutes = t.Minutes;
            this.Seconds = t.Seconds;
        }

        /// <summary>
        /// Null or "" gives an all-zero duration with no error. Digits build up in pendingNumber
        /// until a unit letter stores them, so "P12D" sets Days to 12. Unknown characters are
        /// skipped.
        /// </summary>
        public Duration(string s, out FormatException errorOut)
        {
            FormatException formatException = new FormatException("String format error for the interval " + s + ". Check https://en.wikipedia.org/wiki/ISO_8601#Durations for more informations.");
            Years = 0;
            Months = 0;
            Weeks = 0;
            Days = 0;
            Hours = 0;
            Minutes = 0;
            Seconds = 0;

            if (s == null || s == "")
            {
                errorOut = null;
                return;
            }

            // Only an uppercase leading P is accepted here, although a lowercase p is tolerated
            // later in the loop.
            if (!s.StartsWith("P"))
            {
                errorOut = formatException;
                return;
            }

            // pendingNumber is -1 while no digits are pending; a unit letter with no digits before it
            // stores -1 into that field.
            int pendingNumber = -1;
            // inDatePart is true in the date part and false after T, which lets M mean months
            // before T and minutes after it.
            bool inDatePart = true;
            for (int i = 0; i < s.Length; i++)
            {
                 if (char.IsDigit(s[i])) 
                 {
                     if (pendingNumber == -1)
                     {
                         pendingNumber = (int)char.GetNumericValue(s[i]);
                     }
                     else
                     {
                         pendingNumber = pendingNumber * 10 + (int)char.GetNumericValue(s[i]);
                     }
                 }
                else if ((s[i] == 'P' || s[i]=='p'))
                {
                    // P is accepted only as the first character with no digits before it.
                    if (i!=0 || pendingNumber != -1) 
                    {
                        errorOut = formatException;
                        return;
                    }
                }
                else if (s[i] == 'Y' || s[i] == 'y') 
                {
                    // Units must appear in descending order: a year after any smaller unit is
                    // rejected.
                    if ( this.Years != 0  || this.Months > 0 || this.Weeks > 0 || this.Days > 0 || this.Hours > 0 || this.Minutes > 0 || this.Seconds > 0 || !inDatePart)
                    {
                        errorOut = formatException;
                        return;
                    }
                    this.Years = pendingNumber;
                    pendingNumber = -1;
                }
                else if ((s[i] == 'M' || s[i] == 'm') & inDatePart)
                {
                    if (this.Months != 0 || this.Weeks > 0 || this.Days > 0 || this.Hours > 0 || this.Minutes > 0 || this.Seconds > 0 || !inDatePart)
                    {
                        errorOut = formatException;
                        return;
                    }
                    this.Months = pendingNumber;
                    pendingNumber = -1;
                }
                else if (s[i] == 'W' || s[i] == 'w')
                {
                    if (this.Weeks != 0 || this.Days > 0 || this.Hours > 0 || this.Minutes > 0 || this.Seconds > 0 || !inDatePart)
                    {
                        errorOut = formatException;
                        return;
                    }
                    this.Weeks = pendingNumber;
                    pendingNumber = -1;
                }
                else if (s[i] == 'D' || s[i] == 'd')
                {
                    if (this.Days != 0 || this.Hours > 0 || this.Minutes > 0 || this.Seconds > 0 || !inDatePart)
                    {
                        errorOut = formatException;
                        return;
                    }
                    this.Days = pendingNumber;
                    pendingNumber = -1;
                }
                else if (s[i] == 'T' || s[i] == 't')
                {
                    // A second T, or digits left unassigned before T, is a format error.
                    if (!inDatePart || pendingNumber != -1)
                    {
                        errorOut = formatException;
                        return;
                    }
                    inDatePart = false;
                }
                else if (s[i] == 'H' || s[i] == 'h')
                {
                    // Hours are only accepted after T.
                    if (this.Hours != 0 || this.Minutes > 0 || this.Seconds > 0 || inDatePart)
                    {
                        errorOut = formatException;
                        return;
                    }
                    this.Hours = pendingNumber;
                    pendingNumber = -1;
                }
                else if (s[i] == 'M' || s[i] == 'm')
                {
                    if (!inDatePart)
                    {
                        if (this.Minutes != 0 || this.Seconds > 0 || inDatePart)
                        {
                            errorOut = formatException;
                            return;
                        }
                        this.Minutes = pendingNumber;
                        pendingNumber = -1;
                    }

                }
                else if ((s[i] == 'S' || s[i] == 's') && !inDatePart)
                {
                    if(this.Seconds != 0)
                    {
                        errorOut = formatException;
                        return;
                    }
                    this.Seconds = pendingNumber;
                    pendingNumber = -1;
                }
            }

            errorOut = null;
        }

        /// <summary>
        /// Zero fields are left out and T is written only when a time field is non-zero, so an
        /// all-zero duration prints as "P".
        /// </summary>
        public override string ToString()
        {
            string str = "P";
            if (this.Years != 0)
                str += this.Years.ToString()+"Y";
            if (this.Months != 0)
                str += this.Months.ToString()+"M";
            if (this.Weeks != 0)
                str += this.Weeks.ToString()+"W";
            if (this.Days != 0)
                str += this.Days.ToString()+"D";
            if(this.Hours != 0 || this.Minutes != 0 || this.Seconds != 0)
                str += "T";
            if (this.Hours != 0)
                str += this.Hours.ToString()+"H";
            if (this.Minutes != 0)
                str += this.Minutes.ToString()+"M";
            if (this.Seconds != 0)
                str += this.Seconds.ToString()+"S";
            return str;
        }

        public Duration(int years = 0, int months = 0, int weeks = 0, int days = 0, int hours = 0, int minutes = 0, int seconds = 0)
        {
            this.Years = years;
            this.Months = months;
            this.Weeks = weeks;
            this.Days = days;
            this.Hours = hours;
            this.Minutes = minutes;
            this.Seconds = seconds;
        }

        /// <summary>
        /// Compares field by field from years down to seconds with no carrying between units, so
        /// P1M is greater than P40D. Returns 9 when either side is null or all-zero.
        /// </summary>
        public static int Compare(Duration t1, Duration t2)
        {
            if (t1 == null || t2 == null)
            {
                return 9;
            }

            if (t1.IsEmpty() || t2.IsEmpty())
            {
                return 9;
            }

            if (t1.Years < t2.Years)
                return -1;
            if (t1.Years > t2.Years)
                return 1;
            if (t1.Months < t2.Months)
                return -1;
            if (t1.Months > t2.Months)
                return 1;
            if (t1.Weeks < t2.Weeks)
                return -1;
            if (t1.Weeks > t2.Weeks)
                return 1;
            if (t1.Days < t2.Days)
                return -1;
            if (t1.Days > t2.Days)
                return 1;
            if (t1.Hours < t2.Hours)
                return -1;
            if (t1.Hours > t2.Hours)
                return 1;
            if (t1.Minutes < t2.Minutes)
                return -1;
            if (t1.Minutes > t2.Minutes)
                return 1;
            if (t1.Seconds < t2.Seconds)
                return -1;
            if (t1.Seconds > t2.Seconds)
                return 1;
            return 0;
        }
        public bool IsEmpty()
        {
            if (Years == 0 && Months == 0 && Weeks == 0 && Days == 0
                && Hours == 0 && Minutes == 0 && Seconds == 0)
                return true;
            return false;
        }
        /// <summary>
        /// True when Days is the only non-zero field.
        /// </summary>
        public bool OnlyDaysSet()
        {
            if (Years == 0 && Months == 0 && Weeks == 0 && Days!=0
                && Hours == 0 && Minutes == 0 && Seconds == 0)
                return true;
            return false;
        }
        /// <summary>
        /// When both sides hold only days the day counts are compared directly; otherwise the
        /// field-by-field Compare is used. An empty duration on either side is never within.
        /// </summary>
        public bool WithinDuration(Duration t)
        {
            if (this.IsEmpty() || t.IsEmpty())
                return false;
            if(this.OnlyDaysSet() && t.OnlyDaysSet())
                return this.Days <= t.Days;
            return Compare(this, t) <= 0 ;
        }
        /// <summary>
        /// Mirror of WithinDuration: empty on either side gives false.
        /// </summary>
        public bool AfterDuration(Duration t)
        {
            if (this.IsEmpty() || t.IsEmpty())
                return false;
            if (this.OnlyDaysSet() && t.OnlyDaysSet())
                return this.Days > t.Days;
            return Compare(this, t) > 0;
        }

        /// <summary>
        /// Not after t: the day counts when both hold only days, otherwise Compare. An empty duration
        /// on either side gives false.
        /// </summary>
        public bool BeforeOrEqualDuration(Duration t)
        {
            return WithinDuration(t);
        }

        /// <summary>
        /// Strictly shorter than t; empty on either side gives false.
        /// </summary>
        public bool BeforeDuration(Duration t)
        {
            if (t == null || this.IsEmpty() || t.IsEmpty())
                return false;
            if (this.OnlyDaysSet() && t.OnlyDaysSet())
                return this.Days < t.Days;
            return Compare(this, t) < 0;
        }

        /// <summary>
        /// At least as long as t; empty on either side gives false.
        /// </summary>
        public bool AfterOrEqualDuration(Duration t)
        {
            if (t == null || this.IsEmpty() || t.IsEmpty())
                return false;
            if (this.OnlyDaysSet() && t.OnlyDaysSet())
                return this.Days >= t.Days;
            return Compare(this, t) >= 0;
        }

        /// <summary>
        /// Length in seconds, with the year as 365.25 days and the month as 30.4375 days (the
        /// same approximation GetInterval uses), so durations written in different units compare.
        /// </summary>
        public double ToTotalSeconds()
        {
            double days = Years * 365.25 + Months * 30.4375 + Weeks * 7 + Days;
            return ((days * 24 + Hours) * 60 + Minutes) * 60 + Seconds;
        }

        /// <summary>
        /// True when both dates parse and the death is not before the birth.
        /// </summary>
        public static bool IsValidInterval(string dateBirth, string dateDeath)
        {
            if (!DateTime.TryParse(dateBirth, CultureInfo.InvariantCulture, DateTimeStyles.None, out var birth)
                || !DateTime.TryParse(dateDeath, CultureInfo.InvariantCulture, DateTimeStyles.None, out var death))
                return false;
            return death >= birth;
        }

        /// <summary>
        /// ISO 8601 duration from a date of birth to a date of death, the year taken as 365.25 days
        /// and the month as 30.4375 days; 400 days give "P1Y1M5D", equal dates give "P".
        /// </summary>
        public static string GetInterval(string dateBirth, string dateDeath)
        {
            var span = DateTime.Parse(dateDeath, CultureInfo.InvariantCulture) - DateTime.Parse(dateBirth, CultureInfo.InvariantCulture);
            var d = new Duration();
            int days = span.Days;
            if (days > 0)
            {
                d.Years = (int)(days / 365.25);
                days -= (int)(d.Years * 365.25);
                d.Months = (int)(days / 30.4375);
                days -= (int)(d.Months * 30.4375);
                d.Weeks = days / 7;
                d.Days = days - d.Weeks * 7;
            }
            d.Hours = span.Hours;
            d.Minutes = span.Minutes;
            d.Seconds = span.Seconds;
            return d.ToString();
        }

        /// <summary>
        /// Part 2 has no interval column, so a condition there carries its interval as an ISO 8601
        /// duration in brackets after the code, URI or text: "BA00(P2Y)".
        /// </summary>
        private static readonly Regex Part2ConditionDuration = new Regex(@"\s*\((P[0-9YMWDTHSymwdths]+)\)\s*$");

        /// <summary>
        /// True when the value ends with a bracketed duration.
        /// </summary>
        public static bool HasConditionDuration(string condition)
        {
            return condition != null && Part2ConditionDuration.IsMatch(condition);
        }

        /// <summary>
        /// The bracketed duration of a Part 2 value, or null when it has none.
        /// </summary>
        public static string GetDurationFromPart2Condition(string condition)
        {
            if (condition == null) return null;
            var m = Part2ConditionDuration.Match(condition);
            return m.Success ? m.Groups[1].Value : null;
        }

        /// <summary>
        /// The Part 2 value without its bracketed duration; null stays null.
        /// </summary>
        public static string GetCleanConditionFromPart2ConditionDuration(string condition)
        {
            if (condition == null) return null;
            return Part2ConditionDuration.Replace(condition, "");
        }

        /// <summary>
        /// Inverse of the two above: appends the interval in brackets when there is one, so a
        /// written Part 2 value reads back with the same interval.
        /// </summary>
        public static string GetConditionWithDuration(string condition, string interval)
        {
            if (string.IsNullOrEmpty(condition) || string.IsNullOrEmpty(interval))
                return condition;
            return condition + "(" + interval + ")";
        }
    }
}
