using System;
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

            Assert.Equal("(state=open OR type<>bug) AND (urgency>=3 AND report)", filter.ToString());
        }

        [Fact]
        public void UnclosedParenthesisIsASyntaxError()
        {
            var parser = new FilterParser();

            Assert.Equal("Invalid syntax (invalid use of parentheses).", Assert.Throws<FormatException>(() => parser.Parse("(state=open or (type=bug)")).Message);
            Assert.False(parser.TryParse(") state=open", out Filter filter));
        }

        [Fact]
        public void FiltersMatchWorkItems()
        {
            var item = new XWorkItem { Title = "Monthly report", Urgency = 4 };
            Filter filter = new AndFilter(new EqualFilter(FilterField.Find, "REPORT"), new GreaterEqualFilter(FilterField.Urgency, 3f));

            Assert.True(filter.Evaluate(item));
            item.Urgency = 2;
            Assert.False(filter.Evaluate(item));
            Assert.False(new EqualFilter(FilterField.Title, "invoice").Evaluate(item));
        }

        [Fact]
        public void EffortFilterSkipsItemsWithoutEffort()
        {
            var none = new XWorkItem();
            var oneDay = new XWorkItem { EffortMin = new Effort(1f), EffortMax = new Effort(1f) };
            Filter filter = new EqualFilter(FilterField.EffortMin, new Effort(1f));

            Assert.False(filter.Evaluate(none));
            Assert.True(filter.Evaluate(oneDay));
            Assert.True(new DifferentFilter(FilterField.EffortMax, new Effort(1f)).Evaluate(none));
        }
    }
}
