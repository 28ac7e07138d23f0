using System;
using System.Globalization;

namespace SYTAREX.DataUI.GanttChart
{
    /// <summary>
    /// A calendar day without a time. Its int value counts days from 1 January 0001, so it rises
    /// by one a day and two dates compare and subtract as whole days.
    /// </summary>
    public struct Date
    {
        private int _intDay;

        public Date(DateTime Value)
        {
            _intDay = (int)(Value.Date.Ticks / TimeSpan.TicksPerDay);
        }

        public static Date Today
        {
            get { return new Date(DateTime.Today); }
        }

        /// <summary>
        /// The month's name (1 = January) in the current culture.
        /// </summary>
        public static string MonthString(int Month)
        {
            return CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(Month);
        }

        private DateTime Value
        {
            get { return new DateTime(_intDay * TimeSpan.TicksPerDay); }
        }

        public int Month
        {
            get { return Value.Month; }
        }

        public int Day
        {
            get { return Value.Day; }
        }

        public DayOfWeek DayOfWeek
        {
            get { return Value.DayOfWeek; }
        }

        public Date AddDays(int Days)
        {
            Date d = this;
            d._intDay += Days;
            return d;
        }

        /// <summary>
        /// Days from this date to Value: positive when Value is later.
        /// </summary>
        public int DiffDays(Date Value)
        {
            return Value._intDay - _intDay;
        }

        public static Date operator ++(Date Value)
        {
            return Value.AddDays(1);
        }

        public static bool operator ==(Date A, Date B)
        {
            return A._intDay == B._intDay;
        }

        public static bool operator !=(Date A, Date B)
        {
            return A._intDay != B._intDay;
        }

        public static explicit operator int(Date Value)
        {
            return Value._intDay;
        }

        public override bool Equals(object obj)
        {
            return obj is Date && ((Date)obj)._intDay == _intDay;
        }

        public override int GetHashCode()
        {
            return _intDay;
        }

        public override string ToString()
        {
            return Value.ToShortDateString();
        }
    }
}
