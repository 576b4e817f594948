/*
 * Holds a work effort as whole minutes on an eight-hour workday, so one day is 480 minutes. Every
 * constructor reduces its input to that single count, and Days, Hours and Minutes split it back
 * into workday units. Comparison, equality and Add all work on the minute count.
 */
using System;

namespace XPlan.Logic
{

    public struct Effort : IComparable<Effort>
    {


        public const int WorkHoursPerDay = 8;
        public const int WorkMinutesPerDay = WorkHoursPerDay * 60;

        private int totalMinutes;


        public Effort(float totalDays)
        {
            // Rounds to the nearest minute: 1.5625 days is 750 minutes, and 1.001 days is 480.48,
            // stored as 480.
            this.totalMinutes = (int)Math.Round(totalDays * WorkMinutesPerDay, 0);
        }

        public Effort(int days, int hours, int minutes)
        {
            // Parts are not normalised: (0, 10, 0) is 600 minutes, which Days and Hours report as
            // 1 day and 2 hours.
            this.totalMinutes = days * WorkMinutesPerDay + hours * 60 + minutes;
        }

        public int Days
        {
            get
            {
                return (totalMinutes) / WorkMinutesPerDay;
            }
        }

        public int Hours
        {
            get
            {
                // Hours left after whole workdays: for 750 minutes Days is 1 and Hours is 12 - 8 =
                // 4, leaving Minutes at 750 - 480 - 240 = 30.
                return totalMinutes / 60 - Days * WorkHoursPerDay;
            }
        }

        public int Minutes
        {
            get
            {
                return totalMinutes - Days * WorkMinutesPerDay - Hours * 60;
            }
        }

        public float TotalDays
        {
            get
            {
                return (float)Math.Round((totalMinutes / (float)WorkMinutesPerDay), 6);
            }
        }

        public float TotalHours
        {
            get
            {
                return (float)Math.Round((totalMinutes / (float)60), 6);
            }
        }

        public int TotalMinutes
        {
            get
            {
                return totalMinutes;
            }
        }





        public static int Compare(Effort a, Effort b)
        {
            if (a.TotalMinutes > b.TotalMinutes)
            {
                return 1;
            }
            else
                if (a.TotalMinutes < b.TotalMinutes)
            {
                return -1;
            }
            else
            {
                return 0;
            }

        }

        public static int Compare(float aDays, float bDays)
        {
            // Both values are rounded to whole minutes first, so 1.0 and 1.001 days compare equal.
            return Compare(new Effort(aDays), new Effort(bDays));
        }

        public int CompareTo(Effort obj)
        {
            return Compare(this, obj);
        }

        public static bool AreEqual(Effort a, Effort b)
        {
            return a.TotalMinutes == b.TotalMinutes;
        }

        public static bool AreEqual(Effort? a, Effort? b)
        {
            if (!a.HasValue && !b.HasValue) return true;
            if (!a.HasValue || !b.HasValue) return false;
            return a.Value.TotalMinutes == b.Value.TotalMinutes;
        }

        public static Effort Parse(string s)
        {
            var parser = new EffortParser();
            return parser.Parse(s);
        }

        public static bool TryParse(string s, out Effort v)
        {
            try
            {
                v = Parse(s);
                return true;
            }
            catch
            {
                // Any exception from parsing, not only a syntax error, yields a zero effort and
                // false.
                v = new Effort(0);
                return false;
            }
        }

        public Effort Add(Effort e)
        {
            // Adds through day fractions rounded to six places, then rounds back to whole minutes:
            // 750 plus 30 minutes is 1.5625 + 0.0625 = 1.625 days, or 780 minutes.
            return new Effort(this.TotalDays + e.TotalDays);
        }

    }
}
