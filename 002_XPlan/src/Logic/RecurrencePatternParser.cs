/*
 * Converts recurrence patterns to and from a compact text form: '#', a type code (D, W, MD, MR, YD
 * or YR), that type's digits, then optional '&' modifiers. Of those modifiers only "&R" with a
 * repeat interval is used. Encode writes this form from a pattern object, Parse reads it back into
 * a new object, and GetRecurrenceType reads only the prefix. GetFirstDate parses a pattern and
 * asks it for the next date from a start date.
 */
using System;
using System.Collections.Generic;

namespace XPlan.Logic
{
    public static class RecurrencePatternParser
    {
        /// <summary>
        /// States of Parse's character scanner: before the leading '#', inside the pattern part,
        /// and inside a modifier.
        /// </summary>
        private enum RecurrenceParsingStatus
        {
            Idle,
            ParsingPattern,
            ParsingModifier
        }




        public static DateTime? GetFirstDate(DateTime startDate, string pattern)
        {
            // Parse runs first, so malformed text throws its FormatException, even for an unknown
            // prefix that GetRecurrenceType would reject with ArgumentException. Blank text parses
            // to null and returns null at the type check, before p is used.
            var p = Parse(pattern);

            if (GetRecurrenceType(pattern) == RecurrenceType.None)
            {
                return null;
            }

            return p.GetNextDate(startDate);
        }


        /// <summary>
        /// Only the prefix is checked, upper-cased first as Parse does. Null or blank gives None; an
        /// unknown prefix throws ArgumentException.
        /// </summary>
        public static RecurrenceType GetRecurrenceType(string patternText)
        {
            string text = (patternText ?? "").Trim().ToUpper();

            if (string.IsNullOrEmpty(text))
            {
                return RecurrenceType.None;
            }

            if (text.StartsWith("#D"))
            {
                return RecurrenceType.Daily;
            }

            if (text.StartsWith("#W"))
            {
                return RecurrenceType.Weekly;
            }

            if (text.StartsWith("#MD"))
            {
                return RecurrenceType.DayOfMonth;
            }

            if (text.StartsWith("#MR"))
            {
                return RecurrenceType.RelativeDayOfMonth;
            }

            if (text.StartsWith("#YD"))
            {
                return RecurrenceType.DayOfYear;
            }

            if (text.StartsWith("#YR"))
            {
                return RecurrenceType.RelativeDayOfYear;
            }


            // Any other prefix, including text without a leading '#', throws.
            throw new ArgumentException("Invalid recurrence pattern.");
        }


        /// <summary>
        /// Returns an empty string for null or for a pattern of any other type, since every type
        /// test fails. Weekday flags are written as digits, 1 for Monday through 7 for Sunday, so a
        /// weekly Monday, Wednesday and Friday pattern becomes "#W135".
        /// </summary>
        public static string Encode(RecurrencePattern pattern)
        {
            string text = "";

            RecurrencePattern basePattern;
            if (pattern is DailyRecurrencePattern)
            {
                DailyRecurrencePattern p = pattern as DailyRecurrencePattern;
                basePattern = p;

                text += "#D";
                if (p.Monday)
                {
                    text += "1";
                }

                if (p.Tuesday)
                {
                    text += "2";
                }

                if (p.Wednesday)
                {
                    text += "3";
                }

                if (p.Thursday)
                {
                    text += "4";
                }

                if (p.Friday)
                {
                    text += "5";
                }

                if (p.Saturday)
                {
                    text += "6";
                }

                if (p.Sunday)
                {
                    text += "7";
                }


            }
            else if (pattern is WeeklyRecurrencePattern)
            {
                WeeklyRecurrencePattern p = pattern as WeeklyRecurrencePattern;
                basePattern = p;

                text += "#W";
                if (p.Monday)
                {
                    text += "1";
                }

                if (p.Tuesday)
                {
                    text += "2";
                }

                if (p.Wednesday)
                {
                    text += "3";
                }

                if (p.Thursday)
                {
                    text += "4";
                }

                if (p.Friday)
                {
                    text += "5";
                }

                if (p.Saturday)
                {
                    text += "6";
                }

                if (p.Sunday)
                {
                    text += "7";
                }


            }
            else if (pattern is DayOfMonthRecurrencePattern)
            {
                DayOfMonthRecurrencePattern p = pattern as DayOfMonthRecurrencePattern;
                basePattern = p;

                // Day is padded to two digits, so day 5 becomes "#MD05"; Parse accepts either
                // width because it reads the whole rest as one number.
                text += "#MD" + p.Day.ToString().PadLeft(2, '0');

            }
            else if (pattern is RelativeDayOfMonthRecurrencePattern)
            {
                RelativeDayOfMonthRecurrencePattern p = pattern as RelativeDayOfMonthRecurrencePattern;
                basePattern = p;

                // Relative day and weekday are each written as their plain number with no padding;
                // Parse reads exactly one digit for each.
                text += "#MR" + ((int)p.RelativeDay).ToString() + p.DayOfWeek.ToString();

            }
            else if (pattern is DayOfYearRecurrencePattern)
            {
                DayOfYearRecurrencePattern p = pattern as DayOfYearRecurrencePattern;
                basePattern = p;

                // Month and day take two digits each, matching the fixed offsets Parse reads: 25
                // December gives "#YD1225".
                text += "#YD" + p.Month.ToString().PadLeft(2, '0') + p.Day.ToString().PadLeft(2, '0');

            }
            else if (pattern is RelativeDayOfYearRecurrencePattern)
            {
                RelativeDayOfYearRecurrencePattern p = pattern as RelativeDayOfYearRecurrencePattern;
                basePattern = p;

                text += "#YR" + p.Month.ToString().PadLeft(2, '0') + ((int)p.RelativeDay).ToString() + p.DayOfWeek.ToString();

            }
            else
            {
                return "";
            }

            // The default interval of 1 is left out; Parse restores it when no "&R" modifier is
            // present.
            if (basePattern.RepeatInterval > 1)
            {
                text += "&R" + basePattern.RepeatInterval.ToString();
            }

            return text;


        }




        /// <summary>
        /// Returns null for null, empty or whitespace-only text. Otherwise the text must start with
        /// '#' and contain no second '#', or a FormatException is thrown.
        /// </summary>
        public static RecurrencePattern Parse(string text)
        {

            RecurrencePattern pattern;
            RecurrenceParsingStatus status = RecurrenceParsingStatus.Idle;
            string patternText = "";
            List<string> modifierTokens = new List<string>();
            string modifierToken = "";

            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            // Upper-casing lets lower-case input such as "#w135&r2" match the upper-case tests
            // below.
            foreach (var c in (text ?? "").Trim().ToUpper().ToCharArray())
            {

                if (status == RecurrenceParsingStatus.Idle)
                {
                    if (c == '#')
                    {
                        patternText = c.ToString();
                        status = RecurrenceParsingStatus.ParsingPattern;
                    }
                    else
                    {
                        // Any character before the first '#' is a format error; leading spaces
                        // were already removed by Trim.
                        throw new FormatException("Invalid recurrence format.");
                    }
                }
                else if (status == RecurrenceParsingStatus.ParsingPattern)
                {
                    // '&' ends the pattern part and opens the first modifier. The '&' stays at the
                    // front of the modifier token, which is why modifiers are tested with
                    // StartsWith("&R").
                    if (c == '&')
                    {
                        status = RecurrenceParsingStatus.ParsingModifier;
                        modifierToken = c.ToString();

                    }
                    else
                    if (c == '#')
                    {
                        throw new FormatException("Invalid recurrence format.");
                    }
                    else
                    {
                        patternText += c.ToString();
                    }
                }
                else if (status == RecurrenceParsingStatus.ParsingModifier)
                {
                    if (c == '&')
                    {

                        status = RecurrenceParsingStatus.ParsingModifier;
                        // Each further '&' closes the current modifier and opens the next; the
                        // last one is added after the loop.
                        modifierTokens.Add(modifierToken);
                        modifierToken = c.ToString();
                    }
                    else
                    if (c == '#')
                    {
                        throw new FormatException("Invalid recurrence format.");
                    }
                    else
                    {
                        modifierToken += c.ToString();
                    }
                }
                else
                {
                    throw new InvalidOperationException("Invalid recurrence parsing state.");
                }

            }


            if (!string.IsNullOrEmpty(modifierToken))
            {
                modifierTokens.Add(modifierToken);
            }


            if (string.IsNullOrEmpty(patternText))
            {
                throw new FormatException("Invalid recurrence format.");
            }
            else
            {

                // Day digits may appear in any order and other characters are ignored, so "#D51"
                // and "#D15" both select Monday and Friday; "#D" with no digits throws.
                if (patternText.StartsWith("#D"))
                {
                    if (patternText.Length < 3)
                    {
                        throw new FormatException("Invalid recurrence pattern.");
                    }

                    pattern = new DailyRecurrencePattern();
                    (pattern as DailyRecurrencePattern).Monday = patternText.Contains("1");
                    (pattern as DailyRecurrencePattern).Tuesday = patternText.Contains("2");
                    (pattern as DailyRecurrencePattern).Wednesday = patternText.Contains("3");
                    (pattern as DailyRecurrencePattern).Thursday = patternText.Contains("4");
                    (pattern as DailyRecurrencePattern).Friday = patternText.Contains("5");
                    (pattern as DailyRecurrencePattern).Saturday = patternText.Contains("6");
                    (pattern as DailyRecurrencePattern).Sunday = patternText.Contains("7");
                }
                else if (patternText.StartsWith("#W"))
                {
                    if (patternText.Length < 3)
                    {
                        throw new FormatException("Invalid recurrence pattern.");
                    }

                    pattern = new WeeklyRecurrencePattern();
                    (pattern as WeeklyRecurrencePattern).Monday = patternText.Contains("1");
                    (pattern as WeeklyRecurrencePattern).Tuesday = patternText.Contains("2");
                    (pattern as WeeklyRecurrencePattern).Wednesday = patternText.Contains("3");
                    (pattern as WeeklyRecurrencePattern).Thursday = patternText.Contains("4");
                    (pattern as WeeklyRecurrencePattern).Friday = patternText.Contains("5");
                    (pattern as WeeklyRecurrencePattern).Saturday = patternText.Contains("6");
                    (pattern as WeeklyRecurrencePattern).Sunday = patternText.Contains("7");
                }
                else if (patternText.StartsWith("#MD"))
                {
                    if (patternText.Length < 4)
                    {
                        throw new FormatException("Invalid recurrence pattern.");
                    }

                    pattern = new DayOfMonthRecurrencePattern();
                    (pattern as DayOfMonthRecurrencePattern).Day = int.Parse(patternText.Substring(3));

                }
                else if (patternText.StartsWith("#MR"))
                {
                    // Needs one digit for the relative day and one for the weekday, read at
                    // positions 3 and 4; anything after them is ignored.
                    if (patternText.Length < 5)
                    {
                        throw new FormatException("Invalid recurrence pattern.");
                    }

                    pattern = new RelativeDayOfMonthRecurrencePattern();
                    (pattern as RelativeDayOfMonthRecurrencePattern).RelativeDay = (RelativeDayOfMonth)int.Parse(patternText.Substring(3, 1));
                    (pattern as RelativeDayOfMonthRecurrencePattern).DayOfWeek = int.Parse(patternText.Substring(4, 1));

                }
                else
                if (patternText.StartsWith("#YD"))
                {
                    // Requires four digits after "#YD": two for the month at position 3 and two
                    // for the day at position 5. Longer text is accepted and the extra ignored.
                    if (patternText.Length < 7)
                    {
                        throw new FormatException("Invalid recurrence pattern.");
                    }

                    pattern = new DayOfYearRecurrencePattern();
                    (pattern as DayOfYearRecurrencePattern).Month = int.Parse(patternText.Substring(3, 2));
                    (pattern as DayOfYearRecurrencePattern).Day = int.Parse(patternText.Substring(5, 2));

                }
                else if (patternText.StartsWith("#YR"))
                {
                    // Two month digits, then one digit each for relative day and weekday:
                    // "#YR0315" gives Month 3, relative day value 1 and DayOfWeek 5.
                    if (patternText.Length < 7)
                    {
                        throw new FormatException("Invalid recurrence pattern.");
                    }

                    pattern = new RelativeDayOfYearRecurrencePattern();
                    (pattern as RelativeDayOfYearRecurrencePattern).Month = int.Parse(patternText.Substring(3, 2));
                    (pattern as RelativeDayOfYearRecurrencePattern).RelativeDay = (RelativeDayOfMonth)int.Parse(patternText.Substring(5, 1));
                    (pattern as RelativeDayOfYearRecurrencePattern).DayOfWeek = int.Parse(patternText.Substring(6, 1));

                }
                else
                {
                    throw new FormatException("Invalid recurrence pattern.");
                }

                // The interval defaults to 1. Modifiers other than "&R", and a bare trailing '&',
                // are ignored; when several "&R" modifiers appear, the last wins.
                pattern.RepeatInterval = 1;
                foreach (var t in modifierTokens)
                {
                    // TryParse writes straight into the field, so "#W135&R2" sets RepeatInterval
                    // to 2, while "&R" with no number or with letters throws.
                    if (t.StartsWith("&R") && !int.TryParse(t.Substring(2), out pattern.RepeatInterval))
                    {
                        throw new FormatException("Invalid recurrence pattern.");
                    }

                }

                return pattern;

            }


        }





    }
}
