/*
 * Drives a modal WPF dialog that edits one work item entity, from loading its values into the
 * controls to validating the form and writing it back to the database. Bind must be called first:
 * it stores the item in a field that every later step reads, fills the type, state, recurrence and
 * relative-day lists, and wires the date-clear and picker handlers. Checking a "recurrent" box on
 * the due or end date calls UpdateRecurrenceReferenceLayout, which decides which date, effort and
 * recurrence panels are visible. Validate and WriteDb both depend on that panel visibility. Saving
 * runs license checks, then Validate, then WriteDb, and closes the window with DialogResult true
 * only when all of them pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;
using Common;

namespace XPlan
{
	public partial class WorkItemEditForm : Window
	{
		/// <summary>
		/// The entity being edited, set once by Bind and then read by Validate, mutated by WriteDb
		/// and used for its Id by ParentsSearch; calling any other method before Bind fails on this
		/// null field.
		/// </summary>
		private XWorkItem workItem;
		/// <summary>
		/// Grey brush for a date picker with no date; the SelectedDateChanged handlers switch
		/// between this and DateForeground.
		/// </summary>
		protected Brush VoidDateForeground = new SolidColorBrush(Colors.LightGray);
		protected Brush DateForeground = new SolidColorBrush(Colors.Black);
		/// <summary>
		/// Supplies CancelClose for Escape and the Cancel button, and OnValidationFailed to flag an
		/// offending text box with a message.
		/// </summary>
		protected WindowEditHelper editHelper;
		protected WindowHelper helper;
		
		/// <summary>
		/// The helpers receive this window, so they are created after InitializeComponent has built
		/// the named controls they work with.
		/// </summary>
		public WorkItemEditForm()
		{
			this.InitializeComponent();
			this.helper = new WindowHelper(this);
			this.editHelper = new WindowEditHelper(this);
			return;
		}
		
		/// <summary>
		/// Copies every field of the item into the controls and builds the list items that the Get*
		/// readers later convert back. A type or state that is missing or unmatched leaves the
		/// placeholder selected, and Validate then refuses to save until one is chosen.
		/// </summary>
		public void Bind(XWorkItem workItem)
		{
			this.workItem = workItem;
			this.codeBox.Text = workItem.Code;
			this.codeLabel.IsEnabled = XWorkItemType.OtherThanDefaultSequence();
			this.codeBox.IsEnabled = XWorkItemType.OtherThanDefaultSequence();
			// The external code row is shown only in Available mode; in the other modes the box is
			// never filled here, and WriteDb decides what happens to the stored value.
			if (StoreSettings.ExternalCodeField == OptionalFieldMode.Available)
			{
				this.externalCodePanel.Visibility = Visibility.Visible;
				this.externalCodeBox.Text = workItem.ExternalCode;
			}
			else
			{
				this.externalCodePanel.Visibility = Visibility.Collapsed;
			}
			this.titleBox.Text = workItem.Title;
			this.descriptionBox.Text = workItem.Description;
			// Each date picker starts in the void colour before its date is assigned; the matching
			// SelectedDateChanged handler then recolours it according to whether a date is
			// present.
			this.startDate.Foreground = this.VoidDateForeground;
			this.startDate.SelectedDate = workItem.StartDate;
			this.clearStartDateButton.Click += this.ClearStartDateButton_Click;
			this.endDate.Foreground = this.VoidDateForeground;
			this.endDate.SelectedDate = workItem.EndDate;
			this.clearEndDateButton.Click += this.ClearEndDateButton_Click;
			this.dueDate.Foreground = this.VoidDateForeground;
			this.dueDate.SelectedDate = workItem.DueDate;
			this.clearDueDateButton.Click += this.ClearDueDateButton_Click;
			this.toDate.Foreground = this.VoidDateForeground;
			this.toDate.SelectedDate = workItem.ToDate;
			this.clearToDateButton.Click += this.ClearToDateButton_Click;
			// The item's own effort goes in an editable box, and the effort summed from its
			// children sits beside it for comparison; both are formatted by EffortFormatter.
			this.effortBox.Text = Logic.EffortFormatter.ToEditString(workItem.GetEffort());
			this.childrenEffortBox.Text = Logic.EffortFormatter.ToEditString(workItem.GetChildrenEffort());
			// The placeholder carries a null value, which GetTypeId turns into 0, and Validate
			// treats 0 as "no type selected".
			this.typeBox.Items.Add(new ListItem(null, "- select type -"));
			this.typeBox.SelectedIndex = 0;
			Logic.RecurrenceType recurrenceType;
			// Items end up ordered by Level, and the one whose Id equals the item's TypeId is
			// selected by taking the index of the item just added.
			foreach (XWorkItemType type in Main.Db.WorkItemTypes.OrderBy(o => o.Name).OrderBy(o => o.Level))
			{
				this.typeBox.Items.Add(new ListItem(type.Id, type.Name));
				if (type.Id == workItem.TypeId)
				{
					this.typeBox.SelectedIndex = this.typeBox.Items.Count - 1;
				}
				continue;
			}
			this.stateBox.Items.Add(new ListItem(null, "- select state -"));
			this.stateBox.SelectedIndex = 0;
			int? defaultStateId;
			// A state is selected when its Id equals the item's StateId. When StateId is 0, the
			// configured default state is selected instead. Example: StateId 0 with default 4
			// selects the row whose Id is 4, while StateId 7 selects only Id 7 and ignores the
			// default.
			foreach (XWorkItemState state in Main.Db.WorkItemStates.OrderBy(o => o.Order))
			{
				this.stateBox.Items.Add(new ListItem(state.Id, state.Name));
				if (state.Id != workItem.StateId)
				{
					if ((workItem.StateId == 0))
					{
						defaultStateId = StoreSettings.DefaultStateId;
						// This passes only when a default exists and equals this state's Id; with
						// no default configured, every row continues and the placeholder stays
						// selected.
						if ((state.Id == defaultStateId.GetValueOrDefault()
									& defaultStateId.HasValue) == false)
						{
							continue;
						}
					}
					else
					{
						continue;
					}
				}
				this.stateBox.SelectedIndex = this.stateBox.Items.Count - 1;
			}
			// ParentLinks may be null, so the check avoids enumerating it; each parent id is shown
			// next to its title.
			if (workItem.ParentLinks != null)
			{
				foreach (XWorkItemLink link in workItem.ParentLinks)
				{
					this.parentsBox.Add(link.ParentId, XWorkItem.GetTitle(link.ParentId));
				}
			}
			// Removing a parent changes the inherited dates, so the Removed handler recomputes
			// them; the initial call fills the labels for the parents loaded just above.
			this.parentsBox.Removed += this.ParentsBox_Removed;
			this.RefreshParentDates();
			// The search is given the item's own Id and the live parents box, so the item itself
			// and parents already listed never appear as candidates.
			this.parentPick.Source = new WorkItemEditForm.ParentsSearch(workItem.Id, this.parentsBox);
			this.parentPick.DisplayProperty = "Title";
			this.parentPick.ValueProperty = "Id";
			this.parentPick.Selected += this.parentPick_Selected;
			foreach (XTag tag in workItem.Tags)
			{
				this.tagsBox.Add(tag.Id, tag.Name);
			}
			this.tagPick.Source = new WorkItemEditForm.TagSearch(this.tagsBox);
			this.tagPick.DisplayProperty = "Name";
			this.tagPick.ValueProperty = "Id";
			this.tagPick.Selected += this.tagPick_Selected;
			// Each priority (importance, need, urgency) follows one of three modes: Level shows a
			// five-step gauge, Number shows a free numeric box, and any other mode hides the whole
			// panel. WriteDb reads the same setting to decide which control to save from.
			if ((StoreSettings.ImportanceField == PriorityFieldMode.Level))
			{
				this.importanceNumberPanel.Visibility = Visibility.Collapsed;
				this.importanceGauge.Required = false;
				this.importanceGauge.Tip1 = "Detail";
				this.importanceGauge.Tip2 = "Low";
				this.importanceGauge.Tip3 = "Meaningful";
				this.importanceGauge.Tip4 = "High";
				this.importanceGauge.Tip5 = "Critical";
				// Missing values, and values outside 1 to 5, are shown as empty rather than
				// clamped; for example 0 or 6.5 both leave the gauge without a value.
				if (((workItem.Importance.HasValue == false)
					|| ((workItem.Importance < 1)
					|| (workItem.Importance > 5))))
				{
					this.importanceGauge.Value = null;
				}
				else
				{
					// The value is rounded to two decimals and then cast to byte, which drops the
					// fraction: 3.0 becomes 3 and 2.6 becomes 2.
					this.importanceGauge.Value = ((byte)(Math.Round(workItem.Importance.Value, 2)));
				}
			}
			else if ((StoreSettings.ImportanceField == PriorityFieldMode.Number))
			{
				this.importanceGaugePanel.Visibility = Visibility.Collapsed;
				if (((workItem.Importance.HasValue == false)
					|| ((workItem.Importance < 1)
					|| (workItem.Importance > 5))))
				{
					this.importanceNumberBox.Text = "";
				}
				else
				{
					// Number mode shows the value rounded to two decimals in the current culture,
					// so 3.14159 appears as "3.14".
					this.importanceNumberBox.Text = Math.Round(workItem.Importance.Value, 2).ToString();
				}
			}
			else
			{
				this.importancePanel.Visibility = Visibility.Collapsed;
			}
			// Need uses the same three modes and the same 1 to 5 range rule as importance, with
			// its own tip labels.
			if ((StoreSettings.NeedField == PriorityFieldMode.Level))
			{
				this.needNumberPanel.Visibility = Visibility.Collapsed;
				this.needGauge.Required = false;
				this.needGauge.Tip1 = "Negligible";
				this.needGauge.Tip2 = "Useful";
				this.needGauge.Tip3 = "Very useful";
				this.needGauge.Tip4 = "Necessary";
				this.needGauge.Tip5 = "Blocking";
				if (((workItem.Need.HasValue == false)
					|| ((workItem.Need < 1)
					|| (workItem.Need > 5))))
				{
					this.needGauge.Value = null;
				}
				else
				{
					this.needGauge.Value = ((byte)(Math.Round(workItem.Need.Value, 2)));
				}
			}
			else if ((StoreSettings.NeedField == PriorityFieldMode.Number))
			{
				this.needGaugePanel.Visibility = Visibility.Collapsed;
				if (((workItem.Need.HasValue == false)
					|| ((workItem.Need < 1)
					|| (workItem.Need > 5))))
				{
					this.needNumberBox.Text = "";
				}
				else
				{
					this.needNumberBox.Text = Math.Round(workItem.Need.Value, 2).ToString();
				}
			}
			else
			{
				this.needPanel.Visibility = Visibility.Collapsed;
			}
			// Urgency repeats the same three-mode pattern with its own tip labels.
			if ((StoreSettings.UrgencyField == PriorityFieldMode.Level))
			{
				this.urgencyNumberPanel.Visibility = Visibility.Collapsed;
				this.urgencyGauge.Required = false;
				this.urgencyGauge.Tip1 = "Someday";
				this.urgencyGauge.Tip2 = "When convenient";
				this.urgencyGauge.Tip3 = "Near";
				this.urgencyGauge.Tip4 = "Soon";
				this.urgencyGauge.Tip5 = "Immediately";
				if (((workItem.Urgency.HasValue == false)
					|| ((workItem.Urgency < 1)
					|| (workItem.Urgency > 5))))
				{
					this.urgencyGauge.Value = null;
				}
				else
				{
					this.urgencyGauge.Value = ((byte)(Math.Round(workItem.Urgency.Value, 2)));
				}
			}
			else if ((StoreSettings.UrgencyField == PriorityFieldMode.Number))
			{
				this.urgencyGaugePanel.Visibility = Visibility.Collapsed;
				if (((workItem.Urgency.HasValue == false)
					|| ((workItem.Urgency < 1)
					|| (workItem.Urgency > 5))))
				{
					this.urgencyNumberBox.Text = "";
				}
				else
				{
					this.urgencyNumberBox.Text = Math.Round(workItem.Urgency.Value, 2).ToString();
				}
			}
			else
			{
				this.urgencyPanel.Visibility = Visibility.Collapsed;
			}
			// The stored recurrence reference picks which "recurrent" checkbox starts checked; for
			// None, neither is touched here.
			switch (workItem.RecurrenceReference) {
				case XPlan.Entities.RecurrenceReference.DueDate:
					this.dueDateIsRecurrent.IsChecked = true;
					break;
				
				case XPlan.Entities.RecurrenceReference.EndDate:
					this.endDateIsRecurrent.IsChecked = true;
					break;
			}
			// Brings the checkboxes, date panels, labels, effort panel and occurrence panel into
			// line with the reference read back from the checkboxes.
			this.UpdateRecurrenceReferenceLayout(this.GetRecurrenceReference());
			recurrenceType = workItem.GetRecurrenceType();
			// Item order fixes the indexes used below and in GetRecurrenceType: Daily 0, Weekly 1,
			// DayOfMonth 2, RelativeDayOfMonth 3, DayOfYear 4, RelativeDayOfYear 5.
			this.recurrenceBox.Items.Add(new ListItem(Logic.RecurrenceType.Daily, "Daily"));
			this.recurrenceBox.Items.Add(new ListItem(Logic.RecurrenceType.Weekly, "Weekly"));
			this.recurrenceBox.Items.Add(new ListItem(Logic.RecurrenceType.DayOfMonth, "Monthly (absolute day)"));
			this.recurrenceBox.Items.Add(new ListItem(Logic.RecurrenceType.RelativeDayOfMonth, "Monthly (relative day)"));
			this.recurrenceBox.Items.Add(new ListItem(Logic.RecurrenceType.DayOfYear, "Yearly (absolute day)"));
			this.recurrenceBox.Items.Add(new ListItem(Logic.RecurrenceType.RelativeDayOfYear, "Yearly (relative day)"));
			// Index 0 is also the fallback, so an item whose recurrence type matches none of the
			// branches below shows Daily.
			this.recurrenceBox.SelectedIndex = 0;
			if ((recurrenceType == Logic.RecurrenceType.Daily))
			{
				this.recurrenceBox.SelectedIndex = 0;
			}
			else if ((recurrenceType == Logic.RecurrenceType.Weekly))
			{
				this.recurrenceBox.SelectedIndex = 1;
			}
			else if ((recurrenceType == Logic.RecurrenceType.DayOfMonth))
			{
				this.recurrenceBox.SelectedIndex = 2;
			}
			else if ((recurrenceType == Logic.RecurrenceType.RelativeDayOfMonth))
			{
				this.recurrenceBox.SelectedIndex = 3;
			}
			else if ((recurrenceType == Logic.RecurrenceType.DayOfYear))
			{
				this.recurrenceBox.SelectedIndex = 4;
			}
			else if ((recurrenceType == Logic.RecurrenceType.RelativeDayOfYear))
			{
				this.recurrenceBox.SelectedIndex = 5;
			}
			// The ordinal list carries the values 1 to 4 and 9 for "last"; the weekday list
			// carries 1 (Monday) to 7 (Sunday), which SelectRelativeDayOfTheMonth2 depends on.
			this.relativeDayOfMonth1Box.Items.Add(new ListItem(1, "first"));
			this.relativeDayOfMonth1Box.Items.Add(new ListItem(2, "second"));
			this.relativeDayOfMonth1Box.Items.Add(new ListItem(3, "third"));
			this.relativeDayOfMonth1Box.Items.Add(new ListItem(4, "fourth"));
			this.relativeDayOfMonth1Box.Items.Add(new ListItem(9, "last"));
			this.relativeDayOfMonth2Box.Items.Add(new ListItem(1, "Monday"));
			this.relativeDayOfMonth2Box.Items.Add(new ListItem(2, "Tuesday"));
			this.relativeDayOfMonth2Box.Items.Add(new ListItem(3, "Wednesday"));
			this.relativeDayOfMonth2Box.Items.Add(new ListItem(4, "Thursday"));
			this.relativeDayOfMonth2Box.Items.Add(new ListItem(5, "Friday"));
			this.relativeDayOfMonth2Box.Items.Add(new ListItem(6, "Saturday"));
			this.relativeDayOfMonth2Box.Items.Add(new ListItem(7, "Sunday"));
			this.relativeDayOfMonth1Box.SelectedIndex = 0;
			this.relativeDayOfMonth2Box.SelectedIndex = 0;
			// Recurrence detail fields are filled only when a checkbox set above marks the item
			// recurrent; otherwise they keep their XAML defaults.
			if (this.HasRecurrence())
			{
				// The concrete pattern class decides which controls receive values. Daily and
				// weekly fill the seven weekday boxes, day-based patterns fill the day and month
				// boxes, and relative patterns select the ordinal and weekday lists.
				Logic.RecurrencePattern recurrencePattern = workItem.GetRecurrencePattern();
				if ((recurrencePattern is Logic.DailyRecurrencePattern))
				{
					Logic.DailyRecurrencePattern dailyRecurrencePattern = (recurrencePattern as Logic.DailyRecurrencePattern);
					this.repeatIntervalBox.Text = dailyRecurrencePattern.RepeatInterval.ToString();
					this.occurrenceOnMonday.IsChecked = dailyRecurrencePattern.Monday;
					this.occurrenceOnTuesday.IsChecked = dailyRecurrencePattern.Tuesday;
					this.occurrenceOnWednesday.IsChecked = dailyRecurrencePattern.Wednesday;
					this.occurrenceOnThursday.IsChecked = dailyRecurrencePattern.Thursday;
					this.occurrenceOnFriday.IsChecked = dailyRecurrencePattern.Friday;
					this.occurrenceOnSaturday.IsChecked = dailyRecurrencePattern.Saturday;
					this.occurrenceOnSunday.IsChecked = dailyRecurrencePattern.Sunday;
				}
				else if ((recurrencePattern is Logic.WeeklyRecurrencePattern))
				{
					Logic.WeeklyRecurrencePattern weeklyRecurrencePattern = (recurrencePattern as Logic.WeeklyRecurrencePattern);
					this.repeatIntervalBox.Text = weeklyRecurrencePattern.RepeatInterval.ToString();
					this.occurrenceOnMonday.IsChecked = weeklyRecurrencePattern.Monday;
					this.occurrenceOnTuesday.IsChecked = weeklyRecurrencePattern.Tuesday;
					this.occurrenceOnWednesday.IsChecked = weeklyRecurrencePattern.Wednesday;
					this.occurrenceOnThursday.IsChecked = weeklyRecurrencePattern.Thursday;
					this.occurrenceOnFriday.IsChecked = weeklyRecurrencePattern.Friday;
					this.occurrenceOnSaturday.IsChecked = weeklyRecurrencePattern.Saturday;
					this.occurrenceOnSunday.IsChecked = weeklyRecurrencePattern.Sunday;
				}
				else if ((recurrencePattern is Logic.DayOfMonthRecurrencePattern))
				{
					Logic.DayOfMonthRecurrencePattern dayOfMonthRecurrencePattern = (recurrencePattern as Logic.DayOfMonthRecurrencePattern);
					this.repeatIntervalBox.Text = dayOfMonthRecurrencePattern.RepeatInterval.ToString();
					this.occurrenceDayBox.Text = dayOfMonthRecurrencePattern.Day.ToString();
				}
				else if ((recurrencePattern is Logic.RelativeDayOfMonthRecurrencePattern))
				{
					Logic.RelativeDayOfMonthRecurrencePattern relativeDayOfMonthRecurrencePattern = (recurrencePattern as Logic.RelativeDayOfMonthRecurrencePattern);
					this.repeatIntervalBox.Text = relativeDayOfMonthRecurrencePattern.RepeatInterval.ToString();
					this.SelectRelativeDayOfTheMonth1(relativeDayOfMonthRecurrencePattern.RelativeDay);
					this.SelectRelativeDayOfTheMonth2(relativeDayOfMonthRecurrencePattern.DayOfWeek);
				}
				else if ((recurrencePattern is Logic.DayOfYearRecurrencePattern))
				{
					Logic.DayOfYearRecurrencePattern dayOfYearRecurrencePattern = (recurrencePattern as Logic.DayOfYearRecurrencePattern);
					this.repeatIntervalBox.Text = dayOfYearRecurrencePattern.RepeatInterval.ToString();
					this.occurrenceMonthBox.Text = dayOfYearRecurrencePattern.Month.ToString();
					this.occurrenceDayBox.Text = dayOfYearRecurrencePattern.Day.ToString();
				}
				else if ((recurrencePattern is Logic.RelativeDayOfYearRecurrencePattern))
				{
					Logic.RelativeDayOfYearRecurrencePattern relativeDayOfYearRecurrencePattern = (recurrencePattern as Logic.RelativeDayOfYearRecurrencePattern);
					this.repeatIntervalBox.Text = relativeDayOfYearRecurrencePattern.RepeatInterval.ToString();
					this.occurrenceMonthBox.Text = relativeDayOfYearRecurrencePattern.Month.ToString();
					this.SelectRelativeDayOfTheMonth1(relativeDayOfYearRecurrencePattern.RelativeDay);
					this.SelectRelativeDayOfTheMonth2(relativeDayOfYearRecurrencePattern.DayOfWeek);
				}
				// The offset is stored as a negative number of days and shown as a positive one: a
				// stored -3 is displayed as "3", and WriteDb negates it back.
				if ((workItem.RecurrenceStartDateOffset.HasValue))
				{
					this.recurrenceStartDateOffsetBox.Text = (-workItem.RecurrenceStartDateOffset.Value).ToString();
				}
				else
				{
					this.recurrenceStartDateOffsetBox.Text = null;
				}
				// These counts are nullable, and a null count prints as an empty string, which
				// leaves the box blank.
				this.totalOccurrencesBox.Text = workItem.TotalOccurrences.ToString();
				this.completedOccurrencesBox.Text = workItem.CompletedOccurrences.ToString();
				this.skippedOccurrencesBox.Text = workItem.SkippedOccurrences.ToString();
			}
			this.titleBox.Focus();
			return;
		}
		
		/// <summary>
		/// Maps the ordinal enum to its row in relativeDayOfMonth1Box (First 0 through Last 4); any
		/// other value leaves the current selection, which Bind set to 0.
		/// </summary>
		private void SelectRelativeDayOfTheMonth1(Logic.RelativeDayOfMonth value)
		{
			if ((value == Logic.RelativeDayOfMonth.First))
			{
				this.relativeDayOfMonth1Box.SelectedIndex = 0;
			}
			else if ((value == Logic.RelativeDayOfMonth.Second))
			{
				this.relativeDayOfMonth1Box.SelectedIndex = 1;
			}
			else if ((value == Logic.RelativeDayOfMonth.Third))
			{
				this.relativeDayOfMonth1Box.SelectedIndex = 2;
			}
			else if ((value == Logic.RelativeDayOfMonth.Fourth))
			{
				this.relativeDayOfMonth1Box.SelectedIndex = 3;
			}
			else if ((value == Logic.RelativeDayOfMonth.Last))
			{
				this.relativeDayOfMonth1Box.SelectedIndex = 4;
			}
			return;
		}
		
		/// <summary>
		/// Weekdays are numbered 1 to 7 from Monday and rows from 0, so a value of 3 (Wednesday)
		/// selects row 2.
		/// </summary>
		private void SelectRelativeDayOfTheMonth2(int value)
		{
			this.relativeDayOfMonth2Box.SelectedIndex = (value - 1);
			return;
		}
		
		/// <summary>
		/// Any error while recomputing inherited dates is ignored here, without a prompt, so
		/// removing a parent never shows an error.
		/// </summary>
		private void ParentsBox_Removed(object sender, EventArgs e)
		{
			try
			{
				this.RefreshParentDates();
			}
			catch (Exception)
			{
			}
			return;
		}
		
		/// <summary>
		/// Adds a parent by id unless it is already listed; the title comes from
		/// XWorkItem.GetTitle.
		/// </summary>
		public void AddParent(int id)
		{
			if ((this.parentsBox.Contains(id) == false))
			{
				this.parentsBox.Add(id, XWorkItem.GetTitle(id));
			}
			return;
		}
		
		/// <summary>
		/// Adds a tag by id unless it is already listed; the name comes from XTag.GetName.
		/// </summary>
		public void AddTag(int id)
		{
			if ((this.tagsBox.Contains(id) == false))
			{
				this.tagsBox.Add(id, XTag.GetName(id));
			}
			return;
		}
		
		/// <summary>
		/// The picker's SelectedValue is the chosen item's Id, because ValueProperty is "Id". A
		/// null selection does nothing, and a duplicate is not re-added. The inherited date labels
		/// are refreshed either way.
		/// </summary>
		private void parentPick_Selected(object sender, EventArgs e)
		{
			try
			{
				object selected;
				selected = this.parentPick.SelectedValue;
				if ((selected == null))
				{
					return;
				}
				if ((this.parentsBox.Contains(selected) == false))
				{
					this.parentsBox.Add(selected, XWorkItem.GetTitle(((int)(selected))));
				}
				this.RefreshParentDates();
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
			return;
		}
		
		/// <summary>
		/// Asks XWorkItem for the dates implied by all current parents and shows each one with its
		/// marker: "&gt;" before the start, "&lt;" before the end, and "&lt;&lt;" before the due
		/// date. A missing date leaves its label empty.
		/// </summary>
		private void RefreshParentDates()
		{
			DateTime? inheritedStartDate;
			DateTime? inheritedEndDate;
			DateTime? inheritedDueDate;
			XWorkItem.GetParentDates(this.parentsBox.GetKeys<int>(), out inheritedStartDate, out inheritedEndDate, out inheritedDueDate);
			this.parentStartDateBox.Content = (inheritedStartDate.HasValue ? "inherits >" + inheritedStartDate.Value.ToShortDateString() : "");
			this.parentEndDateBox.Content = (inheritedEndDate.HasValue ? "inherits <" + inheritedEndDate.Value.ToShortDateString() : "");
			this.parentDueDateBox.Content = (inheritedDueDate.HasValue ? "inherits <<" + inheritedDueDate.Value.ToShortDateString() : "");
			return;
		}
		
		/// <summary>
		/// Same flow as parentPick_Selected, but for tags and without date refresh.
		/// </summary>
		private void tagPick_Selected(object sender, EventArgs e)
		{
			try
			{
				object selected;
				selected = this.tagPick.SelectedValue;
				if ((selected == null))
				{
					return;
				}
				if ((this.tagsBox.Contains(selected) == false))
				{
					this.tagsBox.Add(selected, XTag.GetName(((int)(selected))));
				}
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
			return;
		}
		
		/// <summary>
		/// Keys already handled by a control are skipped. Escape cancels through editHelper. Return
		/// saves the form unless focus is in the description box or either picker, so Return typed
		/// there does not submit.
		/// </summary>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			if (e.Handled)
			{
				return;
			}
			if (e.Key == Key.Escape)
			{
				this.editHelper.CancelClose();
			}
			else if (((e.Key == Key.Return)
						&& ((this.descriptionBox.IsFocused == false)
						&& ((this.parentPick.IsFocused == false)
						&& (this.tagPick.IsFocused == false)))))
			{
				// KeyEventArgs derives from RoutedEventArgs, so the key event can be passed
				// straight to the save handler.
				this.saveButton_Click(this, e);
			}
			return;
		}
		
		/// <summary>
		/// F1 in the effort box opens the effort help page.
		/// </summary>
		private void effortBox_KeyUp(object sender, KeyEventArgs e)
		{
			try
			{
				if ((e.Key == Key.F1))
				{
					Help.ShowHelp(HelpPage.Effort, this);
				}
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
			return;
		}
		
		/// <summary>
		/// Clearing only nulls the picker's date; its SelectedDateChanged handler, where one
		/// exists, resets the styling.
		/// </summary>
		private void ClearStartDateButton_Click(object sender, RoutedEventArgs e)
		{
			this.startDate.SelectedDate = null;
			return;
		}
		
		private void ClearEndDateButton_Click(object sender, RoutedEventArgs e)
		{
			this.endDate.SelectedDate = null;
			return;
		}
		
		private void ClearDueDateButton_Click(object sender, RoutedEventArgs e)
		{
			this.dueDate.SelectedDate = null;
			return;
		}
		
		private void ClearToDateButton_Click(object sender, RoutedEventArgs e)
		{
			this.toDate.SelectedDate = null;
			return;
		}
		
		/// <summary>
		/// Checks the form in a fixed order and stops at the first failure. Each failure shows a
		/// message and usually moves focus to the offending control. It returns true only when
		/// every check passes and the user accepts both confirmation prompts. Recurrence checks
		/// apply only to panels that are currently visible.
		/// </summary>
		private bool Validate()
		{
			int sequenceId;
			int num;
			IEnumerable<XWorkItem> items;
			object[] parentIds;
			XWorkItemType workItemType;
			// CODE
			if (!string.IsNullOrWhiteSpace(this.codeBox.Text)) {
				try {
					XWorkItem.ParseCode(this.codeBox.Text, out sequenceId, out num);
				} catch (Exception ex) {
					Main.Prompt.ShowError(ex);
					return false;
				}
				items = XWorkItem.ItemsByNumber(sequenceId, num);
				// When editing an existing item, a match is allowed if the first match is this
				// item itself. When creating a new one, any existing item with that code counts as
				// a duplicate.
				if (workItem.Id > 0) {
					if ((items != null) && (items.Count() > 0) && (items.First().Id != workItem.Id)) {
						this.editHelper.OnValidationFailed(this.codeBox, "Duplicated code.");
						return false;
					}
				} else if ((items != null) && (items.Count() > 0)) {
					this.editHelper.OnValidationFailed(this.codeBox, "Duplicated code.");
					return false;
				}
			}
			// 0 means the placeholder row is selected, as returned by GetTypeId and GetStateId.
			if ((this.GetTypeId() == 0)) {
				Main.Prompt.ShowError("Select type.");
				this.typeBox.Focus();
				return false;
			}
			if ((this.GetStateId() == 0)) {
				Main.Prompt.ShowError("Select state.");
				this.stateBox.Focus();
				return false;
			}
			if (string.IsNullOrWhiteSpace(this.titleBox.Text)) {
				this.editHelper.OnValidationFailed(this.titleBox, "Title is required");
				return false;
			}
			// The type looked up here is the newly selected one, not the stored one, so the level
			// checks below use the form's choice.
			parentIds = this.parentsBox.GetKeys();
			workItemType = Main.Db.WorkItemTypes.Find(new object[] {GetTypeId()});
			foreach (int parentId in parentIds)
			{
				// A work item cannot be ancestor of it self (recursive ancestry)
				if ((XWorkItem.IsAncestor(parentId, workItem.Id)))
				{
					Main.Prompt.ShowError("Recursive ancestors.");
					this.parentsBox.Focus();
					return false;
				}
				// A parent have be of higher or equal hierarchy level than the child
				if ((Main.Db.WorkItems.Find(parentId).Type.Level > workItemType.Level))
				{
					Main.Prompt.ShowError("Parents with lower hierarchical level.");
					this.parentsBox.Focus();
					return false;
				}
				continue;
			}
			// All children of a work items must be of lower or equal hierarchy level than the parent
			if ((workItem.Id > 0) && (workItem.ChildLinks != null))
			{
				foreach (XWorkItemLink link in workItem.ChildLinks)
				{
					if ((link.Child.Type.Level < workItemType.Level))
					{
						Main.Prompt.ShowError("Type has a hierarchical level lower than the descendants.");
						this.parentsBox.Focus();
						return false;
					}
					continue;
				}
			}
			// IMPORTANCE
			if ((StoreSettings.ImportanceField == PriorityFieldMode.Number)) {
				string importanceAsString;
				// The text is converted to the current decimal separator before TryParse, matching
				// the conversion WriteDb applies before float.Parse.
				importanceAsString = Common.Common.ToCurrentDecimalSeparator(this.importanceNumberBox.Text);
				if (!string.IsNullOrWhiteSpace(importanceAsString)) {
					float importanceAsFloat;
					if (((float.TryParse(importanceAsString, out importanceAsFloat) == false) || (importanceAsFloat < 1) || (importanceAsFloat > 5))) {
						Main.Prompt.ShowError("Importance requires be a number between 1 and 5.");
						this.importanceNumberBox.Focus();
						return false;
					}
				}
			}
			// NEED
			if ((StoreSettings.NeedField == PriorityFieldMode.Number)) {
				string needAsString;
				needAsString = Common.Common.ToCurrentDecimalSeparator(this.needNumberBox.Text);
				if (!string.IsNullOrWhiteSpace(needAsString)) {
					float needAsFloat;
					if (((float.TryParse(needAsString, out needAsFloat) == false) || (needAsFloat < 1) || (needAsFloat > 5))) {
						Main.Prompt.ShowError("Need requires be a number between 1 and 5.");
						this.needNumberBox.Focus();
						return false;
					}
				}
			}
			// URGENCY
			if ((StoreSettings.UrgencyField == PriorityFieldMode.Number)) {
				string urgencyAsString;
				urgencyAsString = Common.Common.ToCurrentDecimalSeparator(this.urgencyNumberBox.Text);
				if (!string.IsNullOrWhiteSpace(urgencyAsString)) {
					float urgencyAsFloat;
					if (((float.TryParse(urgencyAsString, out urgencyAsFloat) == false) || (urgencyAsFloat < 1) || (urgencyAsFloat > 5))) {
						Main.Prompt.ShowError("Urgency requires be a number between 1 and 5.");
						this.urgencyNumberBox.Focus();
						return false;
					}
				}
			}
			// EFFORT
			if ((this.effortPanel.Visibility == Visibility.Visible)) {
				try {
					Logic.EffortParser effortParser = new Logic.EffortParser();
					effortParser.ParseRange(this.effortBox.Text);
				} catch (Exception) {
					Main.Prompt.ShowError("Invalid effort.");
					this.effortBox.Focus();
					return false;
				}
			}
			// RECURRENCE PATTERNS
			if ((this.HasRecurrence()))
			{
				// A hierarchy may hold one recurrent item. The selected parents' ancestry, and for
				// an existing item each child's descendants, must contain no other recurrent item.
				if ((XWorkItem.HasUpperHierarchyRecurrentItems(parentsBox.GetKeys().Cast<int>().ToArray())))
				{
					Main.Prompt.ShowError("A recurrent parent work item is already there.\n\nHierarchies can contain a single recurrent work item.");
					return false;
				}
				if (workItem.Id > 0 && workItem.ChildLinks != null)
				{
					foreach (XWorkItemLink link in workItem.ChildLinks)
					{
						if ((XWorkItem.HasLowerHierarchyRecurrentItems(link.ChildId)))
						{
							Main.Prompt.ShowError("A recurrent child work item is already there.\n\nHierarchies can contain a single recurrent work item.");
							return false;
						}
						continue;
					}
				}
			}
			// RECURRENCE
			if ((this.HasRecurrence() && (this.weeklyOccurrencePanel.Visibility == Visibility.Visible)))
			{
				if ((this.occurrenceOnMonday.IsChecked == false))
				{
					if ((this.occurrenceOnTuesday.IsChecked == false))
					{
						if ((this.occurrenceOnWednesday.IsChecked == false))
						{
							if ((this.occurrenceOnThursday.IsChecked == false))
							{
								if ((this.occurrenceOnFriday.IsChecked == false))
								{
									if ((this.occurrenceOnSaturday.IsChecked == false))
									{
										if ((this.occurrenceOnSunday.IsChecked == false))
										{
											Main.Prompt.ShowError("At least one day of the week must be selected.");
											this.occurrenceOnMonday.Focus();
											return false;
										}
									}
								}
							}
						}
					}
				}
			}
			// The month is required and must be an integer from 1 to 12 when the month panel is
			// visible (yearly patterns).
			if ((this.HasRecurrence() && (this.occurrenceMonthPanel.Visibility == Visibility.Visible)))
			{
				if (string.IsNullOrWhiteSpace(this.occurrenceMonthBox.Text))
				{
					Main.Prompt.ShowError("Occurrence month is required.");
					this.occurrenceMonthBox.Focus();
					return false;
				}
				int month;
				if (((int.TryParse(this.occurrenceMonthBox.Text, out month) == false)
							|| ((month < 1) || (month > 12))))
				{
					Main.Prompt.ShowError("Occurrence month must be a number between 1 and 12.");
					this.occurrenceMonthBox.Focus();
					return false;
				}
			}
			// The day must be an integer from 1 to 31 when the day panel is visible (absolute
			// monthly or yearly patterns).
			if ((this.HasRecurrence() && (this.occurrenceDayPanel.Visibility == Visibility.Visible)))
			{
				if (string.IsNullOrWhiteSpace(this.occurrenceDayBox.Text))
				{
					Main.Prompt.ShowError("Occurrence day is required.");
					this.occurrenceDayBox.Focus();
					return false;
				}
				int day;
				if (((int.TryParse(this.occurrenceDayBox.Text, out day) == false)
							|| ((day < 1) || (day > 31))))
				{
					Main.Prompt.ShowError("Occurrence day must be a number between 1 and 31.");
					this.occurrenceDayBox.Focus();
					return false;
				}
			}
			// Total occurrences
			if ((this.HasRecurrence() && (this.occurrencesGeneralPanel.Visibility == Visibility.Visible)))
			{
				if ((string.IsNullOrWhiteSpace(this.totalOccurrencesBox.Text) == false))
				{
					int occurrences;
					if (((int.TryParse(this.totalOccurrencesBox.Text, out occurrences) == false)
								|| (occurrences < 1)))
					{
						Main.Prompt.ShowError("Occurrences must be void or a positive number.");
						this.totalOccurrencesBox.Focus();
						return false;
					}
					if ((occurrences > 1000))
					{
						Main.Prompt.ShowError("Occurrences can't exceed 1000.");
						this.totalOccurrencesBox.Focus();
						return false;
					}
				}
			}
			// Blank is allowed; otherwise the completed count must be an integer of 0 or more.
			if ((this.HasRecurrence() && (this.completedOccurrencesPanel.Visibility == Visibility.Visible)))
			{
				if ((string.IsNullOrWhiteSpace(this.completedOccurrencesBox.Text) == false))
				{
					int occurrences;
					if (((int.TryParse(this.completedOccurrencesBox.Text, out occurrences) == false)
								|| (occurrences < 0)))
					{
						Main.Prompt.ShowError("Completed occurrences must be void or a positive number.");
						this.completedOccurrencesBox.Focus();
						return false;
					}
				}
			}
			// Blank is allowed; otherwise the skipped count must be an integer of 0 or more.
			if ((this.HasRecurrence() && (this.skippedOccurrencesPanel.Visibility == Visibility.Visible)))
			{
				if ((string.IsNullOrWhiteSpace(this.skippedOccurrencesBox.Text) == false))
				{
					int occurrences;
					if (((int.TryParse(this.skippedOccurrencesBox.Text, out occurrences) == false)
								|| (occurrences < 0)))
					{
						Main.Prompt.ShowError("Skipped occurrences must be void or a positive number.");
						this.skippedOccurrencesBox.Focus();
						return false;
					}
				}
			}
			// The offset is required while its panel is visible and must be from 0 to 99; WriteDb
			// stores it negated.
			if ((this.HasRecurrence() && (this.recurrenceStartDateOffsetPanel.Visibility == Visibility.Visible)))
			{
				if ((string.IsNullOrWhiteSpace(this.recurrenceStartDateOffsetBox.Text)))
				{
					Main.Prompt.ShowError("Recurrence start date offset is required.");
					this.recurrenceStartDateOffsetBox.Focus();
					return false;
				}
				int offset;
				if (((int.TryParse(this.recurrenceStartDateOffsetBox.Text, out offset) == false)
								|| ((offset < 0) || (offset > 99))))
				{
					Main.Prompt.ShowError("Start date can only be set between 0 and 99 days before the occurrence date.");
					this.recurrenceStartDateOffsetBox.Focus();
					return false;
				}
			}
			// The date that recurrence is anchored to, when set, must fall on the pattern built
			// from the current form values; GetRecurrencePattern reads the text boxes at this
			// point.
			if (this.GetRecurrenceReference() == XPlan.Entities.RecurrenceReference.DueDate) {
				if (dueDate.SelectedDate.HasValue) {
					if (GetRecurrencePattern().Matches(dueDate.SelectedDate.Value) == false) {
						Main.Prompt.ShowError("Next due date incompatible with the recurrence pattern.");
						this.skippedOccurrencesBox.Focus();
						return false;
					}
				}
			} else if (this.GetRecurrenceReference() == XPlan.Entities.RecurrenceReference.EndDate) {
				if (endDate.SelectedDate.HasValue) {
					if (GetRecurrencePattern().Matches(endDate.SelectedDate.Value) == false) {
						Main.Prompt.ShowError("Next end date incompatible with the recurrence pattern.");
						this.skippedOccurrencesBox.Focus();
						return false;
					}
				}
			}
			// Repeat interval is required and must be from 1 to 1000 while its panel is visible.
			if ((this.HasRecurrence() && (this.repeatIntervalPanel.Visibility == Visibility.Visible)))
			{
				if ((string.IsNullOrWhiteSpace(this.repeatIntervalBox.Text)))
				{
					Main.Prompt.ShowError("Repeat interval required.");
					this.repeatIntervalBox.Focus();
					return false;
				}
				int repeatInterval;
				if (((int.TryParse(this.repeatIntervalBox.Text, out repeatInterval) == false)
							|| (repeatInterval < 1)))
				{
					Main.Prompt.ShowError("Repeat interval must be 1 or higher.");
					this.repeatIntervalBox.Focus();
					return false;
				}
				if ((repeatInterval > 1000))
				{
					Main.Prompt.ShowError("Repeat interval can't exceed 1000.");
					this.repeatIntervalBox.Focus();
					return false;
				}
			}
			// Having both an end-by date and a total count prompts for confirmation; declining
			// returns to the total box.
			if ((this.HasRecurrence() && (string.IsNullOrWhiteSpace(this.totalOccurrencesBox.Text) == false)))
			{
				if ((this.toDate.SelectedDate.HasValue && (Main.Prompt.AskConfirmation("'Until' date and total occurrences may conflict.\r\n\r\nDo you confirm?") == false)))
				{
					this.totalOccurrencesBox.Focus();
					return false;
				}
			}
			// Zero parent work items confirmation
			if ((this.parentsBox.Count <= 0))
			{
				bool confirmed;
				confirmed = Main.Prompt.AskConfirmation("No parents.\r\n\r\nDo you confirm?");
				if ((confirmed == false))
				{
					this.parentsBox.Focus();
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// True whenever either the due or the end date is marked recurrent.
		/// </summary>
		private bool HasRecurrence()
		{
			return (GetRecurrenceReference() != XPlan.Entities.RecurrenceReference.None);
		}
		
		/// <summary>
		/// Due date takes precedence if both boxes are checked; UpdateRecurrenceReferenceLayout
		/// normally keeps at most one checked.
		/// </summary>
		private XPlan.Entities.RecurrenceReference GetRecurrenceReference()
		{
			if ((this.dueDateIsRecurrent.IsChecked == true))
			{
				return XPlan.Entities.RecurrenceReference.DueDate;
			}
			else if ((this.endDateIsRecurrent.IsChecked == true))
			{
				return XPlan.Entities.RecurrenceReference.EndDate;
			}
			else
			{
				return XPlan.Entities.RecurrenceReference.None;
			}
		}
		
		/// <summary>
		/// With no SelectedValuePath, SelectedValue is the ListItem itself. Its null value, from
		/// the placeholder, becomes 0; any other value is unboxed as int.
		/// </summary>
		private int GetTypeId()
		{
			object typeId;
			typeId = ((ListItem)(this.typeBox.SelectedValue)).Value;
			if ((typeId == null))
			{
				return 0;
			}
			return ((int)(typeId));
		}
		
		private int GetStateId()
		{
			object stateId;
			stateId = ((ListItem)(this.stateBox.SelectedValue)).Value;
			if ((stateId == null))
			{
				return 0;
			}
			return ((int)(stateId));
		}
		
		/// <summary>
		/// A null list value maps to None; every row Bind adds carries a concrete recurrence type.
		/// </summary>
		private Logic.RecurrenceType GetRecurrenceType()
		{
			object value;
			value = ((ListItem)(this.recurrenceBox.SelectedValue)).Value;
			if ((value == null))
			{
				return Logic.RecurrenceType.None;
			}
			return ((Logic.RecurrenceType)(value));
		}
		
		/// <summary>
		/// Copies the validated form back into the entity, saves it, lets the item propagate its
		/// changes, and saves again. Fields on panels that are hidden are written as null rather
		/// than read from their controls.
		/// </summary>
		private void WriteDb()
		{
			bool isNew;
			// WORK ITEM PROPERTIES
			isNew = (workItem.Id <= 0);
			// Available writes the trimmed text, Hidden clears the value, and any other mode
			// leaves the stored value as it was.
			if ((StoreSettings.ExternalCodeField == OptionalFieldMode.Available))
			{
				workItem.ExternalCode = this.externalCodeBox.Text.Trim();
			}
			else if ((StoreSettings.ExternalCodeField == OptionalFieldMode.Hidden))
			{
				workItem.ExternalCode = null;
			}
			workItem.Title = titleBox.Text.Trim();
			workItem.Description = descriptionBox.Text.Trim();
			workItem.StartDate = startDate.SelectedDate;
			// A recurrent due date hides the end panel and a recurrent end date collapses the due
			// panel, so the hidden date is cleared rather than saved.
			if ((this.endDatePanel.Visibility == Visibility.Visible))
			{
				workItem.EndDate = endDate.SelectedDate;
			}
			else
			{
				workItem.EndDate = null;
			}
			if ((this.dueDatePanel.Visibility == Visibility.Visible))
			{
				workItem.DueDate = dueDate.SelectedDate;
			}
			else
			{
				workItem.DueDate = null;
			}
			// EFFORT
			Logic.EffortParser effortParser = new Logic.EffortParser();
			// Blank ends of the range clear the stored minute values, and present ends are
			// assigned as Effort values.
			Range<Logic.Effort> effortRange = effortParser.ParseRange(this.effortBox.Text);
			if ((effortRange.Min.HasValue))
			{
				workItem.EffortMin = effortRange.Min.Value;
			}
			else
			{
				workItem.EffortMinMinutes = null;
			}
			if ((effortRange.Max.HasValue))
			{
				workItem.EffortMax = effortRange.Max.Value;
			}
			else
			{
				workItem.EffortMaxMinutes = null;
			}
			// TAGS
			workItem.WriteTags(this.tagsBox.GetKeys<int>().ToArray());
			// PARENTS
			workItem.WriteParents(this.parentsBox.GetKeys<int>().ToArray());
			// TYPE
			workItem.TypeId = this.GetTypeId();
			// Type and state come from the same list readers that Validate checked for 0.
			workItem.StateId = this.GetStateId();
			// IMPORTANCE
			if ((StoreSettings.ImportanceField == PriorityFieldMode.Level)) {
				// The priority value is taken from the gauge or the number box depending on the
				// mode; a hidden panel stores null.
				workItem.Importance = importanceGauge.Value;
			} else if ((StoreSettings.ImportanceField == PriorityFieldMode.Number)) {
				if ((string.IsNullOrWhiteSpace(this.importanceNumberBox.Text))) {
					workItem.Importance = null;
				} else {
					workItem.Importance = float.Parse(Common.Common.ToCurrentDecimalSeparator(this.importanceNumberBox.Text));
				}
			} else {
				workItem.Importance = null;
			}
			// NEED
			if ((StoreSettings.NeedField == PriorityFieldMode.Level)) {
				workItem.Need = needGauge.Value;
			} else if ((StoreSettings.NeedField == PriorityFieldMode.Number)) {
				if ((string.IsNullOrWhiteSpace(this.needNumberBox.Text))) {
					workItem.Need = null;
				} else {
					workItem.Need = float.Parse(Common.Common.ToCurrentDecimalSeparator(this.needNumberBox.Text));
				}
			} else {
				workItem.Need = null;
			}
			// URGENCY
			if ((StoreSettings.UrgencyField == PriorityFieldMode.Level)) {
				workItem.Urgency = urgencyGauge.Value;
			} else if ((StoreSettings.UrgencyField == PriorityFieldMode.Number)) {
				if ((string.IsNullOrWhiteSpace(this.urgencyNumberBox.Text))) {
					workItem.Urgency = null;
				} else {
					workItem.Urgency = float.Parse(Common.Common.ToCurrentDecimalSeparator(this.urgencyNumberBox.Text));
				}
			} else {
				workItem.Urgency = null;
			}
			// RECURRENCE PATTERN
			if (this.HasRecurrence())
			{
				// Only for recurrent items: stores the pattern, the three counts (null when
				// blank), the reference, the negated offset and the end-by date.
				Logic.RecurrencePattern pattern;
				pattern = this.GetRecurrencePattern();
				workItem.SetRecurrencePattern(pattern);
				if ((string.IsNullOrWhiteSpace(this.totalOccurrencesBox.Text)))
				{
					workItem.TotalOccurrences = null;
				}
				else
				{
					workItem.TotalOccurrences = int.Parse(this.totalOccurrencesBox.Text);
				}
				if ((string.IsNullOrWhiteSpace(this.completedOccurrencesBox.Text)))
				{
					workItem.CompletedOccurrences = null;
				}
				else
				{
					workItem.CompletedOccurrences = int.Parse(this.completedOccurrencesBox.Text);
				}
				if ((string.IsNullOrWhiteSpace(this.skippedOccurrencesBox.Text)))
				{
					workItem.SkippedOccurrences = null;
				}
				else
				{
					workItem.SkippedOccurrences = int.Parse(this.skippedOccurrencesBox.Text);
				}
				workItem.RecurrenceReference = this.GetRecurrenceReference();
				if ((string.IsNullOrWhiteSpace(this.recurrenceStartDateOffsetBox.Text)))
				{
					workItem.RecurrenceStartDateOffset = null;
				}
				else
				{
					// The box shows days before the occurrence as a positive number and the entity
					// stores them negated: "3" becomes -3.
					workItem.RecurrenceStartDateOffset = -int.Parse(recurrenceStartDateOffsetBox.Text);
				}
				workItem.ToDate = this.toDate.SelectedDate;
			}
			else
			{
				// A non-recurrent item has every recurrence field reset, including the end-by
				// date.
				workItem.RecurrencePattern = null;
				workItem.RecurrenceReference = XPlan.Entities.RecurrenceReference.None;
				workItem.TotalOccurrences = null;
				workItem.CompletedOccurrences = null;
				workItem.SkippedOccurrences = null;
				workItem.RemainingOccurrences = null;
				workItem.ToDate = null;
			}
			// SEQUENCE
			if ((string.IsNullOrWhiteSpace(this.codeBox.Text) == false))
			{
				// The code is parsed again, this time trimmed, into sequence id and number; a
				// blank code stores 0 for both.
				int sequenceId;
				int sequenceNumber;
				XWorkItem.ParseCode(this.codeBox.Text.Trim(), out sequenceId, out sequenceNumber);
				workItem.SequenceId = sequenceId;
				workItem.Number = sequenceNumber;
			}
			else
			{
				workItem.SequenceId = 0;
				workItem.Number = 0;
			}
			// The edit is finalized before the first save, so whatever FinalizeEdit sets on the
			// entity is persisted.
			workItem.FinalizeEdit();
			// SAVE
			if ((isNew))
			{
				// A new item gets its Id and is added to the context only now, after all its
				// fields are set.
				workItem.SetNewId();
				Main.Db.WorkItems.Add(workItem);
			}
			// The first save stores the item itself; Propagate then runs, and its changes are
			// stored by the second save.
			Main.Db.SaveChanges();
			// PROPAGATE UP
			workItem.Propagate();
			// SAVE
			Main.Db.SaveChanges();
			// EVENTS
			workItem.touched = true;
			return;
		}

		/// <summary>
		/// Builds a new pattern object from the current controls for the selected type, and returns
		/// null when the type is None. An empty repeat interval defaults to 1. Day, month and the
		/// relative lists are read without further checks, so Validate's range checks are what keep
		/// these values in range.
		/// </summary>
		private Logic.RecurrencePattern GetRecurrencePattern()
		{
			Logic.RecurrencePattern pattern;
			Logic.RecurrenceType recurrenceType;
			pattern = null;
			recurrenceType = this.GetRecurrenceType();
			if ((recurrenceType == Logic.RecurrenceType.Daily))
			{
				Logic.DailyRecurrencePattern dailyPattern;
				dailyPattern = new Logic.DailyRecurrencePattern();
				dailyPattern.Monday = (this.occurrenceOnMonday.IsChecked == true);
				dailyPattern.Tuesday = (this.occurrenceOnTuesday.IsChecked == true);
				dailyPattern.Wednesday = (this.occurrenceOnWednesday.IsChecked == true);
				dailyPattern.Thursday = (this.occurrenceOnThursday.IsChecked == true);
				dailyPattern.Friday = (this.occurrenceOnFriday.IsChecked == true);
				dailyPattern.Saturday = (this.occurrenceOnSaturday.IsChecked == true);
				dailyPattern.Sunday = (this.occurrenceOnSunday.IsChecked == true);
				if ((string.IsNullOrEmpty(this.repeatIntervalBox.Text)))
				{
					dailyPattern.RepeatInterval = 1;
				}
				else
				{
					dailyPattern.RepeatInterval = int.Parse(this.repeatIntervalBox.Text);
				}
				pattern = dailyPattern;
			}
			else if ((recurrenceType == Logic.RecurrenceType.Weekly))
			{
				Logic.WeeklyRecurrencePattern weeklyPattern;
				weeklyPattern = new Logic.WeeklyRecurrencePattern();
				weeklyPattern.Monday = (this.occurrenceOnMonday.IsChecked == true);
				weeklyPattern.Tuesday = (this.occurrenceOnTuesday.IsChecked == true);
				weeklyPattern.Wednesday = (this.occurrenceOnWednesday.IsChecked == true);
				weeklyPattern.Thursday = (this.occurrenceOnThursday.IsChecked == true);
				weeklyPattern.Friday = (this.occurrenceOnFriday.IsChecked == true);
				weeklyPattern.Saturday = (this.occurrenceOnSaturday.IsChecked == true);
				weeklyPattern.Sunday = (this.occurrenceOnSunday.IsChecked == true);
				if ((string.IsNullOrEmpty(this.repeatIntervalBox.Text)))
				{
					weeklyPattern.RepeatInterval = 1;
				}
				else
				{
					weeklyPattern.RepeatInterval = int.Parse(this.repeatIntervalBox.Text);
				}
				pattern = weeklyPattern;
			}
			else if ((recurrenceType == Logic.RecurrenceType.DayOfMonth))
			{
				Logic.DayOfMonthRecurrencePattern dayOfMonthPattern;
				dayOfMonthPattern = new Logic.DayOfMonthRecurrencePattern();
				dayOfMonthPattern.Day = int.Parse(this.occurrenceDayBox.Text);
				if ((string.IsNullOrEmpty(this.repeatIntervalBox.Text)))
				{
					dayOfMonthPattern.RepeatInterval = 1;
				}
				else
				{
					dayOfMonthPattern.RepeatInterval = int.Parse(this.repeatIntervalBox.Text);
				}
				pattern = dayOfMonthPattern;
			}
			else if ((recurrenceType == Logic.RecurrenceType.RelativeDayOfMonth))
			{
				Logic.RelativeDayOfMonthRecurrencePattern relativeDayOfMonthPattern;
				relativeDayOfMonthPattern = new Logic.RelativeDayOfMonthRecurrencePattern();
				// The ordinal row value (1 to 4, or 9 for last) is cast to RelativeDayOfMonth, and
				// the weekday row value (1 to 7) is used as DayOfWeek directly.
				relativeDayOfMonthPattern.RelativeDay = (Logic.RelativeDayOfMonth)(((ListItem)(this.relativeDayOfMonth1Box.SelectedValue)).Value);
				relativeDayOfMonthPattern.DayOfWeek = (int)(((ListItem)(this.relativeDayOfMonth2Box.SelectedValue)).Value);
				if ((string.IsNullOrEmpty(this.repeatIntervalBox.Text)))
				{
					relativeDayOfMonthPattern.RepeatInterval = 1;
				}
				else
				{
					relativeDayOfMonthPattern.RepeatInterval = int.Parse(this.repeatIntervalBox.Text);
				}
				pattern = relativeDayOfMonthPattern;
			}
			else if ((recurrenceType == Logic.RecurrenceType.DayOfYear))
			{
				Logic.DayOfYearRecurrencePattern dayOfYearPattern;
				dayOfYearPattern = new Logic.DayOfYearRecurrencePattern();
				dayOfYearPattern.Month = int.Parse(this.occurrenceMonthBox.Text);
				dayOfYearPattern.Day = int.Parse(this.occurrenceDayBox.Text);
				if ((string.IsNullOrEmpty(this.repeatIntervalBox.Text)))
				{
					dayOfYearPattern.RepeatInterval = 1;
				}
				else
				{
					dayOfYearPattern.RepeatInterval = int.Parse(this.repeatIntervalBox.Text);
				}
				pattern = dayOfYearPattern;
			}
			else if ((recurrenceType == Logic.RecurrenceType.RelativeDayOfYear))
			{
				Logic.RelativeDayOfYearRecurrencePattern relativeDayOfYearPattern;
				relativeDayOfYearPattern = new Logic.RelativeDayOfYearRecurrencePattern();
				relativeDayOfYearPattern.Month = int.Parse(this.occurrenceMonthBox.Text);
				relativeDayOfYearPattern.RelativeDay = (Logic.RelativeDayOfMonth)(((ListItem)(this.relativeDayOfMonth1Box.SelectedValue)).Value);
				relativeDayOfYearPattern.DayOfWeek = (int)(((ListItem)(this.relativeDayOfMonth2Box.SelectedValue)).Value);
				if ((string.IsNullOrEmpty(this.repeatIntervalBox.Text)))
				{
					relativeDayOfYearPattern.RepeatInterval = 1;
				}
				else
				{
					relativeDayOfYearPattern.RepeatInterval = int.Parse(this.repeatIntervalBox.Text);
				}
				pattern = relativeDayOfYearPattern;
			}
			return pattern;
		}

		/// <summary>
		/// Any exception from license checks, validation or saving is shown to the user, and the
		/// window stays open.
		/// </summary>
		private void saveButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				this.SaveAndClose();
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
			return;
		}
		
		/// <summary>
		/// License checks come first: write permission always, and the add limit only when the item
		/// has no number yet. The window closes only after Validate succeeds and WriteDb completes.
		/// </summary>
		private void SaveAndClose()
		{
			Main.License.CheckWrite();
			if ((workItem.Number <= 0))
			{
				Main.License.CheckAdd(Main.GetTotalWorkItems());
			}
			if ((this.Validate() == false))
			{
				return;
			}
			this.WriteDb();
			// Setting DialogResult lets the caller of ShowDialog see that the item was saved.
			this.DialogResult = true;
			this.Close();
			return;
		}

		/// <summary>
		/// Opens the effort help page with this window as owner, the same page F1 opens in the
		/// effort box.
		/// </summary>
		private void effortHelpButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Help.ShowHelp(HelpPage.Effort, this);
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
			return;
		}

		private void typesHelpButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Help.ShowHelp(HelpPage.Types, this);
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
			return;
		}
		
		/// <summary>
		/// Cancel goes through editHelper, the same path as Escape.
		/// </summary>
		private void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				this.editHelper.CancelClose();
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
			return;
		}

		private void importanceHelpButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Help.ShowHelp(HelpPage.Importance, this);
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
			return;
		}
		
		private void needHelpButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Help.ShowHelp(HelpPage.Need, this);
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
			return;
		}
		
		private void urgencyHelpButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Help.ShowHelp(HelpPage.Urgency, this);
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
			return;
		}
		
		/// <summary>
		/// The start picker only switches colour; unlike end, due and end-by dates, it never turns
		/// bold.
		/// </summary>
		private void startDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if ((startDate.SelectedDate.HasValue == false))
				{
					startDate.Foreground = VoidDateForeground;
				}
				else
				{
					startDate.Foreground = DateForeground;
				}
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
			return;
		}
		
		private void endDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if ((endDate.SelectedDate.HasValue == false))
				{
					endDate.Foreground = VoidDateForeground;
					endDate.FontWeight = FontWeights.Normal;
				}
				else
				{
					endDate.Foreground = DateForeground;
					endDate.FontWeight = FontWeights.Bold;
				}
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
			return;
		}
		
		/// <summary>
		/// A set due date is shown in bold red, using a new brush created on each change.
		/// </summary>
		private void dueDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if ((dueDate.SelectedDate.HasValue == false))
				{
					dueDate.Foreground = VoidDateForeground;
					dueDate.FontWeight = FontWeights.Normal;
				}
				else
				{
					dueDate.Foreground = new SolidColorBrush(Colors.Red);
					dueDate.FontWeight = FontWeights.Bold;
				}
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
			return;
		}
		
		/// <summary>
		/// Clears the urgency gauge, which WriteDb then stores as null in Level mode.
		/// </summary>
		private void clearUrgencyButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				urgencyGauge.Value = null;
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
			return;
		}
		
		private void clearImportanceButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				importanceGauge.Value = null;
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
			return;
		}
		
		private void clearNeedButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				needGauge.Value = null;
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
			return;
		}
		
		/// <summary>
		/// Makes the two "recurrent" checkboxes mutually exclusive around the requested reference,
		/// then sets panels and labels from the checkbox state. Due recurrent shows the recurrence
		/// and due panels and hides the end panel. End recurrent shows the end panel and collapses
		/// the due panel. Neither shows both dates and collapses the recurrence panel. A null
		/// (indeterminate) checkbox is treated as needing reset.
		/// </summary>
		private void UpdateRecurrenceReferenceLayout(XPlan.Entities.RecurrenceReference reference)
		{
			switch (reference)
			{
				case XPlan.Entities.RecurrenceReference.DueDate:
					// Each assignment happens only when the value would change, and a null state
					// is forced to false.
					if ((this.dueDateIsRecurrent.IsChecked != true))
					{
						this.dueDateIsRecurrent.IsChecked = true;
					}
					if ((this.endDateIsRecurrent.IsChecked == null) || (this.endDateIsRecurrent.IsChecked == true))
					{
						this.endDateIsRecurrent.IsChecked = false;
					}
					break;
				
				case XPlan.Entities.RecurrenceReference.EndDate:
					if ((this.dueDateIsRecurrent.IsChecked == null) || (this.dueDateIsRecurrent.IsChecked == true))
					{
						this.dueDateIsRecurrent.IsChecked = false;
					}
					if ((this.endDateIsRecurrent.IsChecked != true))
					{
						this.endDateIsRecurrent.IsChecked = true;
					}
					break;
				
				default:
					if ((this.dueDateIsRecurrent.IsChecked == null) || (this.dueDateIsRecurrent.IsChecked == true))
					{
						this.dueDateIsRecurrent.IsChecked = false;
					}
					if ((this.endDateIsRecurrent.IsChecked == null) || (this.endDateIsRecurrent.IsChecked == true))
					{
						this.endDateIsRecurrent.IsChecked = false;
					}
					break;
			}
			if ((this.dueDateIsRecurrent.IsChecked == true))
			{
				this.recurrencePanel.Visibility = Visibility.Visible;
				// Hidden keeps the end date's layout space while Collapsed frees it; either way
				// WriteDb treats the date as not visible and clears it.
				this.endDatePanel.Visibility = Visibility.Hidden;
				this.dueDatePanel.Visibility = Visibility.Visible;
			}
			else if ((this.endDateIsRecurrent.IsChecked == true))
			{
				this.recurrencePanel.Visibility = Visibility.Visible;
				this.endDatePanel.Visibility = Visibility.Visible;
				this.dueDatePanel.Visibility = Visibility.Collapsed;
			}
			else
			{
				this.recurrencePanel.Visibility = Visibility.Collapsed;
				this.endDatePanel.Visibility = Visibility.Visible;
				this.dueDatePanel.Visibility = Visibility.Visible;
			}
			if ((this.HasRecurrence()))
			{
				// While recurrent, the dates describe the next occurrence, and the labels say so.
				this.startDateLabel.Content = "Start (next occurrence)";
				this.endDateLabel.Content = "End (next occurrence)";
				this.dueDateLabel.Content = "Due (next occurrence)";
			}
			else
			{
				this.startDateLabel.Content = "Start";
				this.endDateLabel.Content = "End";
				this.dueDateLabel.Content = "Due";
			}
			if ((this.HasRecurrence()))
			{
				// Effort is not editable on a recurrent item, and Validate skips its check while
				// this panel is collapsed.
				this.effortPanel.Visibility = Visibility.Collapsed;
			}
			else
			{
				this.effortPanel.Visibility = Visibility.Visible;
			}
			// The occurrence count panel depends on HasRecurrence, so it is refreshed after the
			// checkboxes settle.
			this.UpdateOccurrenceCountPanelLayout();
		}
		
		/// <summary>
		/// Shows the sub-panels for the selected pattern type. Repeat interval and the general
		/// occurrence panel appear for any type; weekdays for daily or weekly; month for yearly;
		/// day for absolute monthly or yearly; ordinal and weekday for relative ones. Validate uses
		/// the same visibility to decide what to check.
		/// </summary>
		private void recurrenceBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				Logic.RecurrenceType s;
				s = this.GetRecurrenceType();
				if ((s != Logic.RecurrenceType.None))
				{
					this.repeatIntervalPanel.Visibility = Visibility.Visible;
					// An empty interval is filled with "1", which also matches the default
					// GetRecurrencePattern uses.
					if ((string.IsNullOrWhiteSpace(this.repeatIntervalBox.Text)))
					{
						this.repeatIntervalBox.Text = "1";
					}
				}
				else
				{
					this.repeatIntervalPanel.Visibility = Visibility.Collapsed;
				}
				if ((s == Logic.RecurrenceType.Daily) || (s == Logic.RecurrenceType.Weekly))
				{
					this.weeklyOccurrencePanel.Visibility = Visibility.Visible;
					// When no weekday is checked, all seven are checked, so a daily or weekly
					// pattern never starts in a state Validate would reject.
					if ((this.occurrenceOnMonday.IsChecked != true) && (this.occurrenceOnTuesday.IsChecked != true) && (this.occurrenceOnWednesday.IsChecked != true) && (this.occurrenceOnThursday.IsChecked != true) && (this.occurrenceOnFriday.IsChecked != true) && (this.occurrenceOnSaturday.IsChecked != true) && (this.occurrenceOnSunday.IsChecked != true))
					{
						this.occurrenceOnMonday.IsChecked = true;
						this.occurrenceOnTuesday.IsChecked = true;
						this.occurrenceOnWednesday.IsChecked = true;
						this.occurrenceOnThursday.IsChecked = true;
						this.occurrenceOnFriday.IsChecked = true;
						this.occurrenceOnSaturday.IsChecked = true;
						this.occurrenceOnSunday.IsChecked = true;
					}
				}
				else
				{
					this.weeklyOccurrencePanel.Visibility = Visibility.Collapsed;
				}
				if ((s == Logic.RecurrenceType.DayOfYear) || (s == Logic.RecurrenceType.RelativeDayOfYear))
				{
					this.occurrenceMonthPanel.Visibility = Visibility.Visible;
				}
				else
				{
					this.occurrenceMonthPanel.Visibility = Visibility.Collapsed;
				}
				if ((s == Logic.RecurrenceType.DayOfMonth) || (s == Logic.RecurrenceType.DayOfYear))
				{
					this.occurrenceDayPanel.Visibility = Visibility.Visible;
				}
				else
				{
					this.occurrenceDayPanel.Visibility = Visibility.Collapsed;
				}
				if ((s == Logic.RecurrenceType.RelativeDayOfMonth) || (s == Logic.RecurrenceType.RelativeDayOfYear))
				{
					this.relativeDayOfMonthPanel.Visibility = Visibility.Visible;
				}
				else
				{
					this.relativeDayOfMonthPanel.Visibility = Visibility.Collapsed;
				}
				if ((s != Logic.RecurrenceType.None))
				{
					this.occurrencesGeneralPanel.Visibility = Visibility.Visible;
				}
				else
				{
					this.occurrencesGeneralPanel.Visibility = Visibility.Collapsed;
				}
				// The unit label follows the pattern type: days, weeks, months for both monthly
				// types, years for both yearly types, and empty otherwise.
				if ((s == Logic.RecurrenceType.Daily))
				{
					this.repeatIntervalUnitLabel.Content = "days";
				}
				else if ((s == Logic.RecurrenceType.Weekly))
				{
					this.repeatIntervalUnitLabel.Content = "weeks";
				}
				else if ((s == Logic.RecurrenceType.DayOfMonth))
				{
					this.repeatIntervalUnitLabel.Content = "months";
				}
				else if ((s == Logic.RecurrenceType.RelativeDayOfMonth))
				{
					this.repeatIntervalUnitLabel.Content = "months";
				}
				else if ((s == Logic.RecurrenceType.DayOfYear))
				{
					this.repeatIntervalUnitLabel.Content = "years";
				}
				else if ((s == Logic.RecurrenceType.RelativeDayOfYear))
				{
					this.repeatIntervalUnitLabel.Content = "years";
				}
				else
				{
					this.repeatIntervalUnitLabel.Content = "";
				}
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
			return;
		}
		
		/// <summary>
		/// Checking the end box makes end the reference and unchecks the due box through the layout
		/// update.
		/// </summary>
		private void endDateIsRecurrent_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				this.UpdateRecurrenceReferenceLayout(XPlan.Entities.RecurrenceReference.EndDate);
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
			return;
		}
		
		private void dueDateIsRecurrent_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				this.UpdateRecurrenceReferenceLayout(XPlan.Entities.RecurrenceReference.DueDate);
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
			return;
		}
		
		/// <summary>
		/// Unchecking either box requests None, which also clears the other box before the layout
		/// is recomputed.
		/// </summary>
		private void dueDateIsRecurrent_Unchecked(object sender, RoutedEventArgs e)
		{
			try
			{
				this.UpdateRecurrenceReferenceLayout(XPlan.Entities.RecurrenceReference.None);
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
			return;
		}
		
		private void endDateIsRecurrent_Unchecked(object sender, RoutedEventArgs e)
		{
			try
			{
				this.UpdateRecurrenceReferenceLayout(XPlan.Entities.RecurrenceReference.None);
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
			return;
		}
		
		/// <summary>
		/// The end-by date picker follows the same void/bold styling as the end date.
		/// </summary>
		private void toDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if ((this.toDate.SelectedDate.HasValue == false))
				{
					this.toDate.Foreground = VoidDateForeground;
					this.toDate.FontWeight = FontWeights.Normal;
				}
				else
				{
					this.toDate.Foreground = DateForeground;
					this.toDate.FontWeight = FontWeights.Bold;
				}
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
			return;
		}
		
		/// <summary>
		/// Typing a total can reveal the count panel; errors here are ignored without a prompt.
		/// </summary>
		private void totalOccurrencesBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				this.UpdateOccurrenceCountPanelLayout();
			}
			catch (Exception)
			{
			}
			return;
		}
		
		/// <summary>
		/// The count panel appears only for recurrent items, and then only when a total, completed
		/// or skipped value is filled in or the store setting is Always. For example, a recurrent
		/// item with all three boxes empty and tracking not set to Always keeps it collapsed.
		/// </summary>
		private void UpdateOccurrenceCountPanelLayout()
		{
			if ((this.HasRecurrence()))
			{
				if (((this.totalOccurrencesBox.Text.Length > 0)
							|| ((this.completedOccurrencesBox.Text.Length > 0)
							|| ((this.skippedOccurrencesBox.Text.Length > 0)
							|| (StoreSettings.OccurrenceCountTracking == OccurrenceCountTrackingMode.Always)))))
				{
					this.occurrenceCountPanel.Visibility = Visibility.Visible;
				}
				else
				{
					this.occurrenceCountPanel.Visibility = Visibility.Collapsed;
				}
			}
			else
			{
				this.occurrenceCountPanel.Visibility = Visibility.Collapsed;
			}
			return;
		}
		
		private void recurrenceHelpButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Help.ShowHelp(HelpPage.Recurrence, this);
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
			return;
		}
		
		/// <summary>
		/// Opens the tag editor as a modal child with a fresh tag. The new tag is not added to
		/// tagsBox here; afterwards focus returns to the tag picker.
		/// </summary>
		private void CreateTag_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				XTag tag = new XTag();
				TagEditForm form = new TagEditForm();
				form.Owner = this;
				form.Bind(tag);
				form.ShowDialog();
				this.tagPick.Focus();
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
			return;
		}

		/// <summary>
		/// Search source for the parent picker; it reads the live parents box on every query, so
		/// additions and removals take effect right away.
		/// </summary>
		private class ParentsSearch : TextSearch {
			private int thisId;
			private BagBox parents;
			
			public ParentsSearch(int thisId, BagBox parents) : base()
			{
				this.thisId = thisId;
				this.parents = parents;
				return;
			}
			
			public override IList GetResults(string search)
			{
				int[] parentIds;
				parentIds = parents.GetKeys<int>();
				// A case-insensitive title match that excludes the item itself and its current
				// parents, ordered by title. An empty search matches every remaining title.
				return Main.Db.WorkItems.Where(t => t.Title.ToLower().Contains(search.ToLower()) && (t.Id != thisId) && (parentIds.Contains(t.Id) == false)).OrderBy(o => o.Title).ToList();
			}
		}
		
		/// <summary>
		/// Search source for the tag picker, excluding tags already in the live tags box.
		/// </summary>
		private class TagSearch : TextSearch {
			private BagBox tags;
			
			public TagSearch(BagBox tags) : base()
			{
				this.tags = tags;
				return;
			}
			
			public override IList GetResults(string search)
			{
				int[] tagsIds;
				tagsIds = tags.GetKeys<int>();
				// A case-insensitive name match, ordered by name, leaving out ids already shown in
				// the box.
				return Main.Db.Tags.Where(t => t.Name.ToLower().Contains(search.ToLower()) && (tagsIds.Contains(t.Id) == false)).OrderBy(o => o.Name).ToList();
			}
		}
	}
}
