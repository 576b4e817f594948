/*
 * Turns efforts and effort ranges into text in two styles: a short rounded display form and an
 * exact edit form. Each public method sorts out which bounds of a Range<Effort> are present and
 * hands single values to a private overload of the same name. The edit form uses the ">" and "<"
 * prefixes and unit letters that EffortParser.ParseRange reads.
 */
using System;
using Common;

namespace XPlan.Logic
{
    public class EffortFormatter
    {

        public static string ToDisplayString(Range<Effort> effort)
        {
            if (!effort.Min.HasValue && !effort.Max.HasValue)
            {
                return "";
            }
            else
            {

                if (effort.Min.HasValue && effort.Max.HasValue)
                {
                    if (effort.Max.Value.TotalMinutes == 0)
                    {
                        return "0m";
                    }
                    else
                    {

                        // Bounds within about 5% show as the maximum alone: 1 day to 1.02 days has
                        // a ratio near 0.98 and displays "1d". A wider range such as 2d to 4d
                        // shows only its upper bound, "<4d".
                        if (effort.Min.Value.TotalDays / effort.Max.Value.TotalDays > 0.95)
                        {
                            return ToDisplayString(effort.Max.Value);
                        }
                        else
                        {
                            if (Effort.Compare(effort.Max.Value, effort.Min.Value) > 0)
                            {
                                return "<" + ToDisplayString(effort.Max.Value);
                            }
                            else
                            {
                                return ">" + ToDisplayString(effort.Min.Value);
                            }

                        }
                    }
                }
                else 
                    if (effort.Max.HasValue)
                {
                    return "<" + ToDisplayString(effort.Max.Value);
                }
                else 
                    if (effort.Min.HasValue)
                {
                    return ">" + ToDisplayString(effort.Min.Value);
                }
            }

            return "0m";

        }

        private static string ToDisplayString(Effort effort)
        {
            // Picks a unit by size: whole days from 100 days, one decimal from 2 days, and 1 day
            // only with 0 or 4 leftover hours, minutes ignored. Then hours from 2 leftover hours,
            // counting whole days in, so 1 day 3 hours is "11h". Then 1 hour with 0 or 30 minutes
            // in hours, and anything else in minutes, so 1 hour 15 minutes is "75m". Decimals use
            // the current culture's separator.
            if (effort.Days >= 100)
            {
                return Math.Round(effort.TotalDays, 0).ToString() + "d";
            }
            else
            if (effort.Days >= 2)
            {
                return Math.Round(effort.TotalDays, 1).ToString() + "d";
            }
            else
            if (effort.Days >= 1 && (effort.Hours == 0 || effort.Hours == 4))
            {
                return Math.Round(effort.TotalDays, 1).ToString() + "d";
            }
            else
            if (effort.Hours >= 2)
            {
                return Math.Round(effort.TotalHours, 1).ToString() + "h";
            }
            else
            if (effort.Hours >= 1 && (effort.Minutes == 0 || effort.Minutes == 30))
            {
                return Math.Round(effort.TotalHours, 1).ToString() + "h";
            }
            else
            {
                return effort.TotalMinutes.ToString() + "m";
            }


        }

        public static string ToEditString(Range<Effort> effort)
        {
            // Min.Equals(Max) compares the nullable values by their stored minutes, so equal
            // bounds give a plain value, which ParseRange reads back as an exact effort.
            if (effort.Min.HasValue && effort.Max.HasValue && effort.Min.Equals(effort.Max))
            {
                return ToEditString(effort.Min.Value);
            }
            else
                if (effort.Min.HasValue && !effort.Max.HasValue)
            {
                return ">" + ToEditString(effort.Min.Value);
            }
            else
                if (!effort.Min.HasValue && effort.Max.HasValue)
            {
                return "<" + ToEditString(effort.Max.Value);
            }
            else
                if (effort.Min.HasValue && effort.Max.HasValue)
            {
                return ">" + ToEditString(effort.Min.Value) + " <" + ToEditString(effort.Max.Value);
            }
            else
            {
                return "";
            }

        }

        private static string ToEditString(Effort effort)
        {
            string text = "";

            if (effort.Days > 0)
            {
                text += effort.Days.ToString() + "d";
            }

            if (effort.Hours > 0)
            {
                text += effort.Hours.ToString() + "h";
            }

            // Components are written without spaces and zero parts are skipped, so 750 minutes
            // becomes "1d4h30m". A zero effort still yields "0m" rather than an empty string.
            if (effort.Minutes > 0 || (effort.Days <= 0 && effort.Hours <= 0))
            {
                text += effort.Minutes.ToString() + "m";
            }

            return text;
        }





    }
}
