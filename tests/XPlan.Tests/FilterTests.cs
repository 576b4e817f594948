/*
 * Covers the filter classes: how filter trees print, which inputs the parser rejects, and how
 * single tokens and bare words are read. It also checks how filters evaluate work items and how
 * they compare with one another.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using XPlan.Filters;
using XPlan.Logic;
using Xunit;

namespace XPlan.Tests
{
    /// <summary>
    /// FilterParser finds its field types by reflecting over every type of the planner, windows
    /// included, so beyond its syntax checks it cannot run without WPF; these filters are built as
    /// the parser builds them.
    /// </summary>
    public class FilterTests
    {
        [Fact]
        public void FiltersPrintAsTheSearchSyntax()
        {
            Filter filter = new AndFilter(
                new OrFilter(new EqualFilter(FilterField.State, "open"), new DifferentFilter(FilterField.Type, "bug")),
                new AndFilter(new GreaterEqualFilter(FilterField.Urgency, 3f), new EqualFilter(FilterField.Find, "report")));

            // Each operand of the outer AND that is itself an AND or OR prints in parentheses.
            // Connectors print in capitals, 3f prints as 3, and a Find value prints as the bare
            // word.
            Assert.Equal("(state=open OR type<>bug) AND (urgency>=3 AND report)", filter.ToString());
        }

        [Fact]
        public void UnclosedParenthesisIsASyntaxError()
        {
            var parser = new FilterParser();

            // An unclosed parenthesis makes Parse throw with this message. A leading closing
            // parenthesis makes TryParse return false instead of throwing.
            Assert.Equal("Invalid syntax (invalid use of parentheses).", Assert.Throws<FormatException>(() => parser.Parse("(state=open or (type=bug)")).Message);
            Assert.False(parser.TryParse(") state=open", out Filter filter));
        }

        [Fact]
        public void TokensAfterAnOperatorAndSearchWords()
        {
            var parser = new FilterParser();
            CultureInfo culture = CultureInfo.CurrentCulture;

            // The previously read token type tells ParseFirstToken to expect a value. Leading
            // spaces are skipped, and the quotes around a string are removed from the text it
            // returns.
            Assert.Equal(FilterParser.TokenType.ValueNumber, parser.ParseFirstToken(" 3", FilterParser.TokenType.OperatorGreaterEqual, out string read, out string rest));
            Assert.Equal("3", read);
            Assert.Equal(FilterParser.TokenType.ValueQuotedString, parser.ParseFirstToken(" \"In progress\"", FilterParser.TokenType.OperatorEqual, out read, out rest));
            Assert.Equal("In progress", read);
            try
            {
                // The number is written with the separator that float.TryParse reads.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                parser.ParseFirstToken("1.5", FilterParser.TokenType.OperatorGreater, out read, out rest);
                Assert.Equal(1.5f, float.Parse(read));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            // A search word that begins with a connector's letters is no connector.
            Assert.Equal("report AND orange", parser.Parse("report orange").ToString());
            // Only a whole word "or" is a connector. Words placed side by side without a connector
            // are joined with AND.
            Assert.Equal("report OR android", parser.Parse("report or android").ToString());
        }

        [Fact]
        public void FiltersMatchWorkItems()
        {
            var item = new XWorkItem { Title = "Monthly report", Urgency = 4 };
            // Find matches the title regardless of case, so "REPORT" finds "Monthly report". An
            // urgency of 4 passes >= 3, and an urgency of 2 fails.
            Filter filter = new AndFilter(new EqualFilter(FilterField.Find, "REPORT"), new GreaterEqualFilter(FilterField.Urgency, 3f));

            Assert.True(filter.Evaluate(item));
            item.Urgency = 2;
            Assert.False(filter.Evaluate(item));
            Assert.False(new EqualFilter(FilterField.Title, "invoice").Evaluate(item));
        }

        [Fact]
        public void HierarchyCodeLooksPastAParentWithoutOne()
        {
            var grandparent = new XWorkItem { ExternalCode = "EXT-7", ParentLinks = new List<XWorkItemLink>() };
            var parent = new XWorkItem { ParentLinks = new List<XWorkItemLink> { new XWorkItemLink { Parent = grandparent } } };
            var item = new XWorkItem { ParentLinks = new List<XWorkItemLink> { new XWorkItemLink { Parent = parent } } };

            // The parent has no external code, so the value comes from the grandparent, and
            // "ext-7" matches "EXT-7" regardless of case.
            Assert.True(new EqualFilter(FilterField.HierarchyExternalCode, "ext-7").Evaluate(item));
            Assert.False(new DifferentFilter(FilterField.HierarchyExternalCode, "ext-7").Evaluate(item));
        }

        [Fact]
        public void FiltersWithAMissingOperandCompare()
        {
            Filter open = new EqualFilter(FilterField.State, "open");

            // Equality compares the operands by position and allows a null operand, so the same
            // pair in swapped order is unequal.
            Assert.Equal(new AndFilter(null, open), new AndFilter(null, open));
            Assert.NotEqual(new AndFilter(null, open), new AndFilter(open, null));
            Assert.Equal(new OrFilter(open, null), new OrFilter(open, null));
        }

        [Fact]
        public void EffortFilterSkipsItemsWithoutEffort()
        {
            var none = new XWorkItem();
            var oneDay = new XWorkItem { EffortMin = new Effort(1f), EffortMax = new Effort(1f) };
            Filter filter = new EqualFilter(FilterField.EffortMin, new Effort(1f));

            // An item with no effort fails an equality test on effort but passes a difference
            // test, because its missing value differs from 1.
            Assert.False(filter.Evaluate(none));
            Assert.True(filter.Evaluate(oneDay));
            Assert.True(new DifferentFilter(FilterField.EffortMax, new Effort(1f)).Evaluate(none));
        }
    }
}
