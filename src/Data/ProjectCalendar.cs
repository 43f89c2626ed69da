/*
 * Answers working-day questions for a calendar given as a decoded Hashtable with seven weekday
 * entries and a list of dated exceptions. The constructor validates and normalizes that Hashtable
 * in place, then indexes the weekdays by day of week. IsWorkingDate looks up the date's weekday
 * entry and lets the first exception whose period covers the date override it. GetStart,
 * GetFinish, GetWorkingDays, GetWorkingDate and GetWorkingStartDate all step one day at a time
 * through IsWorkingDate.
 */
using System;
using System.Collections;

namespace MeltaZa.Data
{
    public class ProjectCalendar
    {
        //JSON数据
        protected Hashtable Calendar;

        protected ArrayList WeekDays = null;
        protected ArrayList Exceptions = null;

        public ProjectCalendar(Hashtable calendar) {
            InitCalendar(calendar);
        }

        //工作已经都转换完毕
        protected void ValidCalendar(Hashtable Calendar) {
            if (Calendar["UID"] == null) {
                throw new Exception("日历没有UID标识号");
            }

            ArrayList weekDays = Calendar["WeekDays"] as ArrayList;
            ArrayList exceptions = Calendar["Exceptions"] as ArrayList;

            if (weekDays == null || weekDays.Count != 7) {
                throw new Exception("工作周数据错误");
            }

            if (exceptions == null) {
                Calendar["Exceptions"] = exceptions = new ArrayList();
            }

            //检查工作周数据
            bool hasWorkingDay = false;
            for(int i=0; i<7; i++) {
                Hashtable day = weekDays[i] as Hashtable;

                int dayType = Convert.ToInt32(day["DayType"]);
                int dayWorking = Convert.ToInt32(day["DayWorking"]);

                if ((dayWorking != 0 && dayWorking != 1) || dayType < 1 || dayType > 7) {
                    throw new Exception("工作周数据错误");
                }

                if (dayWorking == 1) {
                    hasWorkingDay = true;
                }
            }

            // At least one working weekday is required, which keeps the day-stepping loops from
            // running forever once they are past every exception period.
            if (!hasWorkingDay) throw new Exception("工作周必须至少有一天是工作日");

            //检查例外日期数据
            for(int i=0, c=exceptions.Count; i<c; i++) {
                Hashtable day = exceptions[i] as Hashtable;

                int dayType = Convert.ToInt32(day["DayType"]);
                int dayWorking = Convert.ToInt32(day["DayWorking"]);

                if ((dayWorking != 0 && dayWorking != 1) || dayType != 0) {
                    throw new Exception("工作周数据错误");
                }

                /*
                <Exception>
                    <Name>Vacation</Name>
                    <TimePeriod>
                        <FromDate>2010-08-27T00:00:00</FromDate>
                        <ToDate>2010-09-02T00:00:00</ToDate>
                    </TimePeriod>
                    <WorkingTimes>
                    </WorkingTimes>
                </Exception>
                */
                // Working and non-working exceptions alike need a period, widened to whole days.
                Hashtable timePeriod = day["TimePeriod"] as Hashtable;
                if (timePeriod == null || timePeriod["FromDate"] == null || timePeriod["ToDate"] == null) {
                    throw new Exception("例外日期数据错误");
                }

                DateTime fromDate = Convert.ToDateTime(timePeriod["FromDate"]);
                DateTime toDate = Convert.ToDateTime(timePeriod["ToDate"]);

                // Stored as DateTime values, FromDate at midnight and ToDate at 23:23:59, which
                // GetDay compares by ticks.
                timePeriod["FromDate"] = new DateTime(fromDate.Year, fromDate.Month, fromDate.Day);
                timePeriod["ToDate"] = new DateTime(toDate.Year, toDate.Month, toDate.Day, 23,23,59);
            }
        }

        /// <summary>
        /// Each entry is placed at DayType-1, so DayType 1 lands at index 0, which GetDay reads for
        /// Sunday because DayOfWeek counts Sunday as 0; DayType 2 is Monday. The clone only
        /// supplies a seven-slot list before the entries are placed.
        /// </summary>
        protected void InitCalendar(Hashtable calendar) {
            ValidCalendar(calendar);
            Calendar = calendar;

            ArrayList weekDaysFromProject = (ArrayList)calendar["WeekDays"];
            WeekDays = (ArrayList)weekDaysFromProject.Clone();
            for(int i=0, c=weekDaysFromProject.Count; i<c; i++) {
                Hashtable day = (Hashtable)weekDaysFromProject[i];

                int dayType = Convert.ToInt32( day["DayType"] );        //1, 2,3,4,5,6,7
                WeekDays[dayType-1] = day;
            }

            // This is the same list object the calendar holds, so the normalized periods are the
            // ones searched.
            Exceptions = calendar["Exceptions"] as ArrayList;
        }

        public bool IsWorkingDate(DateTime date) {
            Hashtable day = GetDay((int)date.DayOfWeek, date);  //date.DayOfWeek Sunday = 0, Monday = 1, ..., Saturday = 6

            return day["DayWorking"].ToString() == "1";
        }

        /// <summary>
        /// Exceptions are checked in list order, and the first period containing the date, bounds
        /// included, replaces the weekday entry. The comparison uses the full time, so a moment
        /// after 23:23:59 on an exception's last day falls back to the weekday entry.
        /// </summary>
        protected Hashtable GetDay(int dayOfWeek, DateTime date) {
            Hashtable day = (Hashtable)WeekDays[dayOfWeek];

            long dateTicks = date.Ticks;
            for(int i=0, c=Exceptions.Count; i<c; i++ ) {
                Hashtable exceptionDay = (Hashtable)Exceptions[i];

                Hashtable time = exceptionDay["TimePeriod"] as Hashtable;
                long startTicks = Convert.ToDateTime( time["FromDate"] ).Ticks;
                long endTicks = Convert.ToDateTime( time["ToDate"] ).Ticks;
                
                if (startTicks <= dateTicks && dateTicks <= endTicks) {
                    day = exceptionDay;
                    break;
                }
            }

            return day;
        }

        //满足工作日数的前一天
        public DateTime GetStart(DateTime finish, int workingDays) {
            // The finish day itself counts if it is a working day. On a Monday-to-Friday week, a
            // Friday finish with 3 days steps Friday, Thursday, Wednesday and returns Wednesday at
            // midnight. Zero or fewer days returns the finish unchanged, time included.
            if (workingDays <= 0) return new DateTime(finish.Ticks);

            DateTime date = new DateTime(finish.Year, finish.Month, finish.Day);

            while(workingDays > 0) {
                bool workingDay = IsWorkingDate(date);
                if (workingDay) {
                    workingDays--;

                    if (workingDays == 0) {
                        break;
                    }
                }

                date = date.AddDays(-1);
            }

            return date;
        }

        //满足工作日数的下一天
        public DateTime GetFinish(DateTime start, int workingDays) {
            // Counts forward from the start day, including it, and returns 23:23:59 of the day
            // that completes the count: on a Monday-to-Friday week, Thursday with 2 days gives
            // Friday, and Saturday with 1 day gives Monday.
            if (workingDays <= 0) return new DateTime(start.Ticks);

            DateTime date = new DateTime(start.Year, start.Month, start.Day);

            while(workingDays > 0) {
                bool workingDay = IsWorkingDate(date);
                if (workingDay) {
                    workingDays--;

                    if (workingDays == 0) {
                        break;
                    }
                }

                date = date.AddDays(1);
            }

            return new DateTime(date.Year, date.Month, date.Day, 23,23,59);
        }

        //开始日，结束日之间有多少工作日
        public int GetWorkingDays(DateTime start, DateTime finish) {
            // Both ends are inclusive, so Monday to Friday of one working week gives 5. Identical
            // instants return 0 before any counting, even on a working day.
            if (start.Ticks == finish.Ticks) return 0;

            start = new DateTime(start.Year, start.Month, start.Day);
            // Moving finish to 23:59:59 keeps its own day inside the loop condition.
            finish = new DateTime(finish.Year, finish.Month, finish.Day, 23, 59, 59);
            if (start > finish) return 0;

            int count = 0;

            DateTime date = start;
            while(date.Ticks < finish.Ticks) {
                bool workingDay = IsWorkingDate(date);
                if (workingDay) {
                    count += 1;
                }

                date = date.AddDays(1);
            }

            return count;
        }

        /// <summary>
        /// With isBack true the search moves forward to the first working day on or after the date
        /// and returns its midnight; with false it moves backward and returns 23:23:59 of the day
        /// found.
        /// </summary>
        public DateTime GetWorkingDate(DateTime date, bool isBack) {
            date = new DateTime(date.Year, date.Month, date.Day);
            
            int dis = isBack ? 1 : -1;
            while(true) {
                bool workingDay = IsWorkingDate(date);
                if (workingDay) {
                    break;
                }

                date = date.AddDays(dis);
            }

            return isBack ?  date :  new DateTime(date.Year, date.Month, date.Day,23,23,59);
        }

        /// <summary>
        /// Moves past |days| working days without counting the starting date: on a Monday-to-Friday
        /// week, Friday with 1 gives Monday and Monday with -1 gives Friday, both at midnight. Zero
        /// returns the input unchanged, time included.
        /// </summary>
        public DateTime GetWorkingStartDate(DateTime date, int days) {
            if (days == 0) return date;

            date = new DateTime(date.Year, date.Month, date.Day);

            int dis = days > 0 ? 1 : -1;
            while(true) {
                if (days == 0) break;

                date = date.AddDays(dis);

                bool workingDay = IsWorkingDate(date);
                if (workingDay) {
                    days -= dis;
                }
            }

            return date;
        }
    }
}
