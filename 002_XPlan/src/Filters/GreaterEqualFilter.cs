/*
 * A filter node that tests whether a work item's value for one field is greater than or equal to a
 * stored value. Evaluate branches on Field: priority, need, urgency and importance are compared as
 * floats, daily windows as times of day, efforts through Effort.Compare, and dates through
 * DoesDateTimeMatch, which resolves named constants against the current date. Equals matches only
 * another GreaterEqualFilter with the same field and value. A field with no branch throws
 * NotSupportedException.
 */
using System;
using XPlan.Logic;
using Common;
using XPlan.Entities;

namespace XPlan.Filters
{
	/// <summary>
	/// Represents an element in a filter's expression tree that evaluates if a work item's value is "greater or equal" compared to another value.
	/// </summary>
	public  class GreaterEqualFilter : UnaryFilter
	{
		public GreaterEqualFilter(FilterField identifier, object value)
		{
			this.Field = identifier;
			this.Value = value;
		}
		
		public override bool Equals(object obj)
		{
			if( ! ( obj is GreaterEqualFilter)) {
				return false;
			}
			GreaterEqualFilter f = (GreaterEqualFilter)obj;
			return Field == f.Field &&
				object.Equals(Value, f.Value);
		}
		public override bool Contains(FilterField id)
		{
			return this.Field == id;
		}
		public override FilterOperator Operator
		{
			get
			{
				return FilterOperator.GreaterEqual;
			}
		}
		public override string ToString()
		{
			return this.ToStringImpl(">=");
		}
		public override bool Evaluate(IWorkItem t, FieldCache cache = null)
		{
			if(Field == FilterField.Priority) {
				// Both sides are rounded to one decimal first, so a priority of 2.44 rounds to 2.4
				// and passes against a value of 2.4. Value is unboxed as float, so it must hold a
				// float.
				return Math.Round(t.GetPriority(cache), 1) >= Math.Round((float)Value, 1);
			}
			else if(Field == FilterField.Need) {
				// An item without this value, or a filter without a value, fails the test instead
				// of matching.
				if(t.Need!=null && Value!=null) {
					return MathEx.Compare(t.Need.Value, (float)Value, 3) >= 0;
				}
				else {
					return false;
				}
			}
			else if(Field == FilterField.Urgency) {
				if(t.Urgency!=null && Value!=null) {
					return MathEx.Compare(t.Urgency.Value, (float)Value, 3) >= 0;
				}
				else {
					return false;
				}
			}
			else if(Field == FilterField.Importance) {
				if(t.Importance!=null && Value!=null) {
					return MathEx.Compare(t.Importance.Value, (float)Value, 3) >= 0;
				}
				else {
					return false;
				}
			}
			else if(Field == FilterField.State) {
				// The comparison is left to the item's CompareToState, and the test passes when it
				// returns zero or more.
				return t.CompareToState((string)Value)>=0;
			}
			else if(Field == FilterField.DailyWindow) { //Daily window end.
				// When IsValueNull reports true, every item passes, even one with no window set.
				if(IsValueNull()) {
					return true;
				}
				// With the Now constant, the bound is the current time of day. Otherwise Value is
				// cast to TimeSpan.
				if(this.Contains(FilterConstValue.Now) && t.DailyWindowEnd!=null) {
					return t.DailyWindowEnd.Value >= DateTime.Now.TimeOfDay;
				}
				else if(t.DailyWindowEnd!=null) {
					return t.DailyWindowEnd.Value >= (TimeSpan)Value;
				}
				else {
					return false;
				}
			}
			else if(Field == FilterField.DailyWindowStart) { //Daily window start.
				if(IsValueNull()) {
					return true;
				}
				if(this.Contains(FilterConstValue.Now) && t.DailyWindowStart!=null) {
					return t.DailyWindowStart.Value >= DateTime.Now.TimeOfDay;
				}
				else if(t.DailyWindowStart!=null) {
					return t.DailyWindowStart.Value >= (TimeSpan)Value;
				}
				else {
					return false;
				}
			}
			else if(Field == FilterField.DailyWindowEnd) { //Daily window end.
				if(IsValueNull()) {
					return true;
				}
				if(this.Contains(FilterConstValue.Now) && t.DailyWindowEnd!=null) {
					return t.DailyWindowEnd.Value >= DateTime.Now.TimeOfDay;
				}
				else if(t.DailyWindowEnd!=null) {
					return t.DailyWindowEnd.Value >= (TimeSpan)Value;
				}
				else {
					return false;
				}
			}
			else if(Field == FilterField.EffortMin) {
				if(t.EffortMin!=null && !IsValueNull()) {
					return Effort.Compare(t.EffortMin.Value, ValueToEffort())>=0;
				}
				else {
					return false;
				}
			}
			else if(Field == FilterField.EffortMax) {
				if(t.EffortMax!=null && !IsValueNull()) {
					return Effort.Compare(t.EffortMax.Value, ValueToEffort())>=0;
				}
				else {
					return false;
				}
			}
			else if(Field == FilterField.Effort) { //ambiguos (refers to both effortMin and effortMax)
				// Effort is tested only against EffortMin.
				if(t.EffortMin!=null && !IsValueNull()) {
					return Effort.Compare(t.EffortMin.Value, ValueToEffort())>=0;
				}
				else {
					return false;
				}
			}
			else if(Field == FilterField.StartDate) { //Only if specified
				return DoesDateTimeMatch(t.BindingStartDate);
			}
			else if(Field == FilterField.EndDate) { //Only if specified
				return DoesDateTimeMatch(t.BindingEndDate);
			}
			else if(Field == FilterField.DueDate) {
				return DoesDateTimeMatch(t.BindingDueDate);
			}
			else if(Field == FilterField.CreationDate) {
				// Creation and edit times are cut to their date, so the time of day does not
				// change the result.
				return DoesDateTimeMatch(t.RecordCreationDate.Date);
			}
			else if(Field == FilterField.EditDate) {
				return DoesDateTimeMatch(t.RecordEditDate.Date);
			}
			else {
				throw new NotSupportedException("Field name is not supported ('"+this.Field.ToString()+"').");
			}
		}

		/// <summary>
		/// Returns true when the given date is not earlier than the bound. Named constants become
		/// offsets from today's midnight: Now and Today use today, Tomorrow adds 1 day,
		/// AfterTomorrow adds 2 days and Yesterday subtracts 1. Other values throw
		/// NotSupportedException.
		/// </summary>
		protected bool DoesDateTimeMatch(DateTime? dateTime)
		{
			// A null filter value matches every item, including one whose date is null.
			if(this.IsValueNull()) {
				return true;
			}
			if(this.Value is DateTime) {
				return (dateTime!=null && ! (Common.Common.Compare(dateTime.Value, (DateTime)this.Value)<0));
			}
			else if(this.Value is FilterConstValue && (FilterConstValue)this.Value==FilterConstValue.Now) {
				return (dateTime!=null && ! (Common.Common.Compare(dateTime.Value, DateTime.Now.Date)<0));
			}
			else if(this.Value is FilterConstValue && (FilterConstValue)this.Value==FilterConstValue.Today) {
				return (dateTime!=null && ! (Common.Common.Compare(dateTime.Value, DateTime.Now.Date)<0));
			}
			else if(this.Value is FilterConstValue && (FilterConstValue)this.Value==FilterConstValue.Tomorrow) {
				return (dateTime!=null && ! (Common.Common.Compare(dateTime.Value, DateTime.Now.Date.AddDays(1))<0));
			}
			else if(this.Value is FilterConstValue && (FilterConstValue)this.Value==FilterConstValue.AfterTomorrow) {
				return (dateTime!=null && ! (Common.Common.Compare(dateTime.Value, DateTime.Now.Date.AddDays(2))<0));
			}
			else if(this.Value is FilterConstValue && (FilterConstValue)this.Value==FilterConstValue.Yesterday) {
				return (dateTime!=null && ! (Common.Common.Compare(dateTime.Value, DateTime.Now.Date.AddDays(-1))<0));
			}
			else if(this.Value is FilterConstValue && (FilterConstValue)this.Value==FilterConstValue.Past) {
				// Past and Future are the only cases where an item with no date still passes.
				return (dateTime==null || ! (Common.Common.Compare(dateTime.Value, DateTime.Now.Date)<0));
			}
			else if(this.Value is FilterConstValue && (FilterConstValue)this.Value==FilterConstValue.Future) {
				return (dateTime==null || ! (Common.Common.Compare(dateTime.Value, DateTime.Now.Date.AddDays(1))<0));
			}
			else {
				throw new NotSupportedException("Invalid filter value for '"+this.Field.ToString()+"'.");
			}
		}
	}
}
