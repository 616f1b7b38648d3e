/*
 * Holds static helpers that convert between hour-and-minute pairs and decimal hours. They
 * normalise minute overflow into whole hours.
 */
using LanvoLix;
using System;
using System.Collections.Generic;

namespace LanvoLixApp.Utilities
{
    public class TimeCalculation
    {
        public class TimeAmount
        {
            public int Hours { get; set; }
            public int Minutes { get; set; }
        }

        /// <summary>
        /// Null Hours or Minutes count as zero. Raw minute totals are normalised afterwards, so
        /// entries of 1:40 and 2:35 sum to 3 hours and 75 minutes, which becomes 4:15. A null or
        /// empty list gives 0:00.
        /// </summary>
        public static TimeAmount SumHourEntries(List<HoursEntry> hourEntries)
        {
            int totalHours = 0;
            int totalMinutes = 0;

            if (hourEntries != null && hourEntries.Count > 0)
            {
                foreach (var entry in hourEntries)
                {
                    if (entry.Hours != null)
                        totalHours += (int)entry.Hours;

                    if (entry.Minutes != null)
                        totalMinutes += (int)entry.Minutes;
                }
            }
            return TimeCalculation.CalculateTime(totalHours, totalMinutes);
        }

        /// <summary>
        /// A null hours or minutes value converts to 0. For example, 1 hour 20 minutes gives 1 +
        /// 0.3333… = 1.33 after rounding to two places.
        /// </summary>
        public static decimal CalculateHours(int? hours, int? minutes)
        {
            decimal totalHours = Convert.ToDecimal(hours);
            decimal totalMinutes = Convert.ToDecimal(minutes) / 60;
            var result = totalHours + totalMinutes;

            return decimal.Round(result, 2);
        }

        /// <summary>
        /// Folds minutes of 60 or more into hours, so 2 hours and 135 minutes becomes 4:15. Smaller
        /// or negative minute values are kept as given.
        /// </summary>
        public static TimeAmount CalculateTime(int hours, int minutes)
        {
            TimeAmount timeAmount = new TimeAmount();
            timeAmount.Hours = hours;

            if (minutes > 59)
            {
                timeAmount.Hours = timeAmount.Hours + minutes / 60;
                timeAmount.Minutes = minutes % 60; 
            }
            else
                timeAmount.Minutes += minutes;

            if (timeAmount.Minutes == 60)
            {
                timeAmount.Hours++;
                timeAmount.Minutes = 0;
            }

            return timeAmount;
        }

        public static TimeAmount CalculateTime(decimal hours)
        {
            TimeAmount timeAmount = new TimeAmount(); ;
            // Truncation goes toward zero, so -1.5 hours gives -1 hours and -30 minutes.
            int hoursPart = (int)Math.Truncate(hours);
            // Uses banker's rounding, so 1.5 hours gives 1:30 and 0.99 gives 0:59 (59.4 minutes).
            // A fraction of 0.995 or more gives 60 minutes, which is carried into hours.
            int minutes = (int)Decimal.Round((hours - hoursPart) * 60);
            if (minutes == 60)
            {
                hoursPart++;
                minutes = 0;
            }

            timeAmount.Hours = hoursPart;
            timeAmount.Minutes = minutes;

            return timeAmount;
        }
    }
}
