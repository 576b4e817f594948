/*
 * Checks effort and recurrence parsing by round trip: text is parsed, then written back or
 * encoded, and must equal the input, while malformed text must throw. The effort tests show that a
 * day counts as 480 minutes and that ranges take a bound after ">" and after "<". The recurrence
 * tests cover one pattern of each kind and a few next dates.
 */
using System;
using Common;
using XPlan.Logic;
using Xunit;

namespace XPlan.Tests
{
    public class EffortTests
    {
        [Fact]
        public void ParsesSumsAndRangesAndWritesThemBack()
        {
            var parser = new EffortParser();

            // Worked sum: 1d + 4h + 30m = 480 + 240 + 30 = 750 minutes, so one day is eight hours
            // of effort.
            Assert.Equal(750, parser.Parse("1d 4h 30m").TotalMinutes);

            Range<Effort> range = parser.ParseRange("> 2d < 5d");
            Assert.Equal(2 * 480, range.Min.Value.TotalMinutes);
            Assert.Equal(5 * 480, range.Max.Value.TotalMinutes);
            // The range's edit string must parse back to an equal range, so the formatter and the
            // parser have to agree on syntax.
            Assert.Equal(range, parser.ParseRange(EffortFormatter.ToEditString(range)));
        }

        [Fact]
        public void RejectsRepeatedUnitsAndReversedRanges()
        {
            var parser = new EffortParser();

            // A unit may appear only once per effort, and a range whose lower bound exceeds its
            // upper bound fails with the same message.
            Assert.Equal("Invalid effort syntax.", Assert.Throws<ArgumentException>(() => parser.Parse("1d 2d")).Message);
            Assert.Equal("Invalid effort syntax.", Assert.Throws<ArgumentException>(() => parser.ParseRange("> 5d < 2d")).Message);
        }
    }

    public class RecurrenceTests
    {
        [Theory]
        [InlineData("#D135")]
        [InlineData("#W15&R2")]
        [InlineData("#MD15")]
        [InlineData("#MR15")]
        [InlineData("#YD1225")]
        [InlineData("#YR0325")]
        public void EachPatternKindParsesAndEncodesBack(string text)
        {
            // Each kind must encode back to exactly the text it came from.
            Assert.Equal(text, RecurrencePatternParser.Encode(RecurrencePatternParser.Parse(text)));
        }

        [Fact]
        public void PatternsGiveTheirNextDates()
        {
            // Start date for the next-date checks; each expected date lies after it.
            var monday = new DateTime(2026, 12, 14);

            // Monday and Friday every second week: the second matching day from the start.
            Assert.Equal(new DateTime(2026, 12, 18), RecurrencePatternParser.Parse("#W15&R2").GetNextDate(monday));
            // Without the "&R" part the text still yields the weekly pattern type.
            Assert.IsType<WeeklyRecurrencePattern>(RecurrencePatternParser.Parse("#W15"));
            // The 15th has already passed on the start date, so the monthly pattern moves on to
            // the 15th of the next month, in the next year.
            Assert.Equal(new DateTime(2027, 1, 15), RecurrencePatternParser.Parse("#MD15").GetNextDate(new DateTime(2026, 12, 16)));
            Assert.Equal(new DateTime(2026, 12, 25), RecurrencePatternParser.Parse("#YD1225").GetNextDate(monday));
        }

        [Fact]
        public void InvalidPatternIsRejected()
        {
            // An unknown kind letter raises FormatException and yields no pattern.
            Assert.Throws<FormatException>(() => RecurrencePatternParser.Parse("#Q1"));
        }
    }
}
