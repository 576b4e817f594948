/*
 * Provides a WPF control for editing one unary filter as three linked editors: a field box, an
 * operator box and a value editor built from a text box, a date picker and a list. SetFilter
 * stores the filter's field, operator and value in the prev* fields and rebuilds the editors in
 * field, operator, value order, because each rebuild reads the selection made by the one before
 * it. User selections go through the SelectionChanged and TextChanged handlers, which update the
 * prev* state, rebuild the editors that depend on them and raise Changed. GetFilter and Validate
 * read the current editors back, building a new filter or throwing an ApplicationException for an
 * incomplete rule.
 */
using XPlan.Filters;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using XPlan;

namespace XPlan
{
    /// <summary>
    /// Interaction logic for UnaryFilterBox.xaml
    /// </summary>
    public partial class UnaryFilterBox : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Removed is raised only by the remove button; Changed is raised after every editor change
        /// and after a removal.
        /// </summary>
        public event EventHandler Removed;
        public event EventHandler Changed;

        /// <summary>
        /// The filter passed to SetFilter; GetFilter never changes it and always builds a new
        /// object.
        /// </summary>
        private Filters.UnaryFilter originalFilter = null;
        /// <summary>
        /// The last chosen field, operator and value, kept across rebuilds so that switching field
        /// or operator can reselect a compatible entry. prevValue may hold a string, DateTime,
        /// TimeSpan, number or FilterConstValue, depending on which editor wrote it.
        /// </summary>
        private FilterField prevField = FilterField.Find;
        private VirtualOperator prevOperator;
        private object prevValue = null;

        /// <summary>
        /// True only while SetFilter is rebuilding the three editors.
        /// </summary>
        private bool settingFilter = false;

        /// <summary>
        /// Extension of the tag names used for text search
        /// </summary>
        private class TagSearch : TextSearch
        {
            /// <summary>
            /// Suggests tag names for a text box by substring match.
            /// </summary>
            public TagSearch() : base()
            {
            }

            public override IList GetResults(string search)
            {
                // Matching is case-insensitive because both sides are lowered, so "Work" matches a
                // tag named "homework"; results are sorted by name.
                return Main.Db.Tags.Where(t => t.Name.ToLower().Contains(search.ToLower())).OrderBy(o => o.Name).ToList();
            }

        }

        #region Operator

        /// <summary>
        /// Equal and Different are split into plain, null and recurrent variants so each can be a
        /// separate operator entry. ToOperators maps every variant back to a real operator and
        /// NeedsValue marks the four Is* variants as carrying no value.
        /// </summary>
        protected enum VirtualOperator
        {
            IsNull = 0,
            IsNotNull = 1,
            IsRecurrent = 2,
            IsNotRecurrent = 3,
            Equal = 4,
            Different = 5,
            Less = 6,
            LessEqual = 7,
            Greater = 8,
            GreaterEqual = 9,
        }

        #endregion

        #region Constructor

        public UnaryFilterBox()
        {
            InitializeComponent();
        }

        #endregion

        #region API

        /// <summary>
        /// Loads an existing filter into the editors. ToVirtualOperator throws
        /// InvalidOperationException for an operator it doesn't map, and that exception is not
        /// caught here.
        /// </summary>
        public void SetFilter(Filters.UnaryFilter filter)
        {
            this.settingFilter = true;

            this.originalFilter = filter;
            this.prevField = filter.Field;
            this.prevOperator = ToVirtualOperator(filter);
            this.prevValue = filter.Value;

            // Order matters: RefreshOperatorBox reads the selected field, and RefreshValueBox
            // reads both the field and the operator.
            RefreshFieldBox();
            RefreshOperatorBox();
            RefreshValueBox();

            this.settingFilter = false;
        }

        /// <summary>
        /// Builds a new filter from the current editors, or returns null when the selection gives
        /// no usable rule. The operator picks the filter class, and the value is then read from
        /// whichever editor is visible.
        /// </summary>
        public Filters.UnaryFilter GetFilter()
        {
            Filters.UnaryFilter filter = null;
            FilterFieldType fieldType = GetSelectedFieldType();
            VirtualOperator? op = GetSelectedOperator();

            if (fieldType == null)
            {
                filter = null;
            }
            else
            {
                if (fieldType.Field == FilterField.Find)
                {
                    // Special, search string
                    filter = new EqualFilter(fieldType.Field, null);
                }
                else if (operatorBox.Visibility != Visibility.Visible || op == null)
                {
                    // A field other than generic search needs a visible operator box with a
                    // selection, or there is no filter.
                    filter = null;
                }
                else if (op == VirtualOperator.IsNull)
                {
                    // The four value-less operators store their meaning in the filter itself: a
                    // null value, or the Recurrent constant.
                    filter = new EqualFilter(fieldType.Field, null);
                }
                else if (op == VirtualOperator.IsNotNull)
                {
                    filter = new DifferentFilter(fieldType.Field, null);
                }
                else if (op == VirtualOperator.IsRecurrent)
                {
                    filter = new EqualFilter(fieldType.Field, FilterConstValue.Recurrent);
                }
                else if (op == VirtualOperator.IsNotRecurrent)
                {
                    filter = new DifferentFilter(fieldType.Field, FilterConstValue.Recurrent);
                }
                else if (op == VirtualOperator.Equal)
                {
                    // Here the value comes from GetSelectedValue, but the block below replaces it
                    // with a value read directly from the visible editor.
                    filter = new EqualFilter(fieldType.Field, GetSelectedValue());
                }
                else if (op == VirtualOperator.Different)
                {
                    filter = new DifferentFilter(fieldType.Field, GetSelectedValue());
                }
                else if (op == VirtualOperator.Less)
                {
                    filter = new LessFilter(fieldType.Field, GetSelectedValue());
                }
                else if (op == VirtualOperator.LessEqual)
                {
                    filter = new LessEqualFilter(fieldType.Field, GetSelectedValue());
                }
                else if (op == VirtualOperator.Greater)
                {
                    filter = new GreaterFilter(fieldType.Field, GetSelectedValue());
                }
                else if (op == VirtualOperator.GreaterEqual)
                {
                    filter = new GreaterEqualFilter(fieldType.Field, GetSelectedValue());
                }

                // Generic search reaches this block too, because GetSelectedOperator reports Equal
                // for it and Equal needs a value. The branches are tried in order: date picker,
                // constant list, time text, string text, number text.
                if (filter != null && op != null && NeedsValue((VirtualOperator)op))
                {
                    // The date picker is visible only after "specific date..." is chosen in the
                    // list, so a list choice such as "today" skips this branch and is read by the
                    // next one.
                    if (fieldType.Allows(ToOperators((VirtualOperator)op), FilterValueType.Date) == true && dateValueBox.Visibility == Visibility.Visible)
                    {
                        // specific date
                        filter.Value = dateValueBox.SelectedDate;
                    }
                    else if (listValueBox.Visibility == Visibility.Visible && textValueBox.Visibility != Visibility.Visible)
                    {
                        // recurrent, tellus, null, etc. The "specific time..." entry shows the
                        // text box, which the time branch below reads.
                        filter.Value = ((ListItem)listValueBox.SelectedValue)?.Value;
                    }
                    else if (fieldType.Allows(ToOperators((VirtualOperator)op), FilterValueType.Time) == true)
                    {
                        // specific time
                        TimeSpan ts;
                        // Unlike the number branch, a time that fails to parse keeps the filter
                        // with a null value instead of dropping it.
                        if (TimeSpan.TryParse(textValueBox.Text, out ts))
                        {
                            filter.Value = ts;
                        }
                        else
                        {
                            filter.Value = null;
                        }
                    }
                    else if (fieldType.Allows(ToOperators((VirtualOperator)op), FilterValueType.String) == true)
                    {
                        // An empty string gives no filter; "abc" gives a filter with value "abc".
                        if (string.IsNullOrEmpty(textValueBox.Text))
                        {
                            filter = null;
                        }
                        else
                        {
                            filter.Value = textValueBox.Text;
                        }
                    }
                    else if (fieldType.Allows(ToOperators((VirtualOperator)op), FilterValueType.Number) == true)
                    {
                        double v;
                        // Parsing uses the current culture, so "3.5" gives 3.5 where "." is the
                        // decimal separator; text that doesn't parse gives no filter.
                        if (double.TryParse(textValueBox.Text, out v))
                        {
                            filter.Value = v;
                        }
                        else
                        {
                            filter = null;
                        }
                    }
                    else
                    {
                        // A field that allows none of these value types for the operator gives no
                        // filter.
                        filter = null;
                    }
                }
            }

            return filter;
        }

        #endregion

        #region Refresh

        /// <summary>
        /// Rebuilds the field list and reselects a field: the current selection when one is shown,
        /// otherwise prevField.
        /// </summary>
        private void RefreshFieldBox()
        {
            FilterField field = this.prevField;
            if (fieldBox.Visibility == Visibility.Visible && fieldBox.Items.Count > 0 && fieldBox.SelectedValue is FilterFieldType)
            {
                field = GetSelectedFieldType().Field;
            }

            FilterFieldType[] types = FilterFieldTypes.GetTypes();

            fieldBox.Items.Clear();
            // The generic search entry is always first; Find is skipped in the loop so it appears
            // only once.
            fieldBox.Items.Add(new ListItem(new XPlan.Filters.FindFilterFieldType(), "- generic search -"));
            foreach (FilterFieldType type in types)
            {
                if (type.Field != FilterField.Find)
                {
                    // Fields not shown to the user are still listed when they are the field being
                    // edited, so a loaded filter on such a field keeps its selection. Each entry's
                    // label is the field's enum name.
                    if (type.ToUser == true || type.Field == field)
                    {
                        fieldBox.Items.Add(new ListItem(type, Enum.GetName(typeof(FilterField), type.Field)));
                    }
                }
            }

            // Nothing is selected if no entry matches.
            SelectField(field);
        }

        /// <summary>
        /// Rebuilds the operator list for the selected field and reselects the previous operator if
        /// the new field offers it, otherwise the first entry.
        /// </summary>
        private void RefreshOperatorBox()
        {
            VirtualOperator? op = this.prevOperator;
            if (operatorBox.Visibility == Visibility.Visible && operatorBox.Items.Count > 0 && operatorBox.SelectedValue != null && operatorBox.SelectedValue is VirtualOperator)
            {
                op = GetSelectedOperator();
            }

            FilterFieldType fieldType = GetSelectedFieldType();
            // Generic search has no operator choice; the box is hidden and the operator is taken
            // to be Equal.
            if (fieldType == null || fieldType is FindFilterFieldType)
            {
                operatorBox.Visibility = Visibility.Collapsed;

                this.prevOperator = VirtualOperator.Equal;
            }
            else
            {
                operatorBox.Items.Clear();

                // Entries are added only when the field allows that operator and constant pair, in
                // a fixed order, so index 0 (the fallback) is the first allowed entry of that
                // order.
                if (fieldType.Allows(FilterOperators.Equal, FilterConstValue.Null) == true)
                    operatorBox.Items.Add(new ListItem(VirtualOperator.IsNull, "= null"));
                if (fieldType.Allows(FilterOperators.Different, FilterConstValue.Null) == true)
                    operatorBox.Items.Add(new ListItem(VirtualOperator.IsNotNull, "<> null"));
                if (fieldType.Allows(FilterOperators.Equal, FilterConstValue.Recurrent) == true)
                    operatorBox.Items.Add(new ListItem(VirtualOperator.IsRecurrent, "= recurrent"));
                if (fieldType.Allows(FilterOperators.Different, FilterConstValue.Recurrent) == true)
                    operatorBox.Items.Add(new ListItem(VirtualOperator.IsNotRecurrent, "<> recurrent"));
                if (fieldType.Allows(FilterOperators.Equal) == true)
                    operatorBox.Items.Add(new ListItem(VirtualOperator.Equal, "="));
                if (fieldType.Allows(FilterOperators.Different) == true)
                    operatorBox.Items.Add(new ListItem(VirtualOperator.Different, "<>"));
                if (fieldType.Allows(FilterOperators.Greater) == true)
                    operatorBox.Items.Add(new ListItem(VirtualOperator.Greater, ">"));
                if (fieldType.Allows(FilterOperators.GreaterEqual) == true)
                    operatorBox.Items.Add(new ListItem(VirtualOperator.GreaterEqual, ">="));
                if (fieldType.Allows(FilterOperators.Less) == true)
                    operatorBox.Items.Add(new ListItem(VirtualOperator.Less, "<"));
                if (fieldType.Allows(FilterOperators.LessEqual) == true)
                    operatorBox.Items.Add(new ListItem(VirtualOperator.LessEqual, "<="));

                operatorBox.Visibility = Visibility.Visible;

                // Setting the selection raises operatorBox_SelectionChanged, which rebuilds the
                // value editor.
                if (op != null)
                {
                    SelectOperator((VirtualOperator)op);
                }

                if (operatorBox.SelectedIndex < 0 && operatorBox.Items.Count > 0)
                {
                    operatorBox.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Shows the editor that matches the selected field and operator and fills it from
        /// prevValue. The checks run in order, so a field allowing dates for the operator gets the
        /// date list even if it also allows strings.
        /// </summary>
        private void RefreshValueBox()
        {
            //  Memorize the values used
            object value = this.prevValue;

            FilterFieldType fieldType = GetSelectedFieldType();
            VirtualOperator? op = GetSelectedOperator();

            // No field, no operator, or a value-less operator: every value editor is hidden.
            if (fieldType == null)
            {
                textValueBox.Visibility = Visibility.Collapsed;
                dateValueBox.Visibility = Visibility.Collapsed;
                listValueBox.Visibility = Visibility.Collapsed;
            }
            else if (op == null)
            {
                textValueBox.Visibility = Visibility.Collapsed;
                dateValueBox.Visibility = Visibility.Collapsed;
                listValueBox.Visibility = Visibility.Collapsed;
            }
            else if (NeedsValue((VirtualOperator)op) == false)
            {
                textValueBox.Visibility = Visibility.Collapsed;
                dateValueBox.Visibility = Visibility.Collapsed;
                listValueBox.Visibility = Visibility.Collapsed;
            }
            else if (fieldType is FindFilterFieldType)
            {
                // Special, any search

                dateValueBox.Visibility = Visibility.Collapsed;
                listValueBox.Visibility = Visibility.Collapsed;
                textValueBox.Visibility = Visibility.Visible;

                // Text is replaced only when the stored value is a string; otherwise the box keeps
                // whatever it showed before.
                if (value is string)
                {
                    textValueBox.Text = (string)value;
                }
            }
            else if (fieldType.Allows(ToOperators((VirtualOperator)op), FilterValueType.Date) == true)
            {
                // The date picker starts hidden; it appears only when "specific date..." is
                // selected, through listValueBox_SelectionChanged.
                textValueBox.Visibility = Visibility.Collapsed;
                dateValueBox.Visibility = Visibility.Collapsed;
                listValueBox.Items.Clear();
                // The "specific date..." entry holds FilterValueType.Date, not a date, so it is
                // always index 0; each constant after it is added only if the field allows it for
                // this operator.
                listValueBox.Items.Add(new ListItem(FilterValueType.Date, "specific date..."));
                if (fieldType.Allows(ToOperators((VirtualOperator)op), FilterConstValue.Now))
                    listValueBox.Items.Add(new ListItem(FilterConstValue.Now, "now"));
                if (fieldType.Allows(ToOperators((VirtualOperator)op), FilterConstValue.Today))
                    listValueBox.Items.Add(new ListItem(FilterConstValue.Today, "today"));
                if (fieldType.Allows(ToOperators((VirtualOperator)op), FilterConstValue.Tomorrow))
                    listValueBox.Items.Add(new ListItem(FilterConstValue.Tomorrow, "tomorrow"));
                if (fieldType.Allows(ToOperators((VirtualOperator)op), FilterConstValue.AfterTomorrow))
                    listValueBox.Items.Add(new ListItem(FilterConstValue.AfterTomorrow, "after tomorrow"));
                if (fieldType.Allows(ToOperators((VirtualOperator)op), FilterConstValue.Future))
                    listValueBox.Items.Add(new ListItem(FilterConstValue.Future, "future"));
                if (fieldType.Allows(ToOperators((VirtualOperator)op), FilterConstValue.Past))
                    listValueBox.Items.Add(new ListItem(FilterConstValue.Past, "past"));
                if (fieldType.Allows(ToOperators((VirtualOperator)op), FilterConstValue.Recurrent))
                    listValueBox.Items.Add(new ListItem(FilterConstValue.Recurrent, "recurrent"));
                if (fieldType.Allows(ToOperators((VirtualOperator)op), FilterConstValue.Yesterday))
                    listValueBox.Items.Add(new ListItem(FilterConstValue.Yesterday, "yesterday"));
                listValueBox.Visibility = Visibility.Visible;

                // A stored DateTime selects the "specific date..." entry; its selection handler
                // then shows the picker with that date. A stored constant is matched by
                // SelectListValue, and anything unmatched falls back to index 0.
                if (value is DateTime)
                {
                    listValueBox.SelectedIndex = 0;
                }
                else if (value != null)
                {
                    SelectListValue(value);
                }
                if (listValueBox.SelectedIndex < 0 && listValueBox.Items.Count > 0)
                {
                    listValueBox.SelectedIndex = 0;
                }
            }
            else if (fieldType.Allows(ToOperators((VirtualOperator)op), FilterValueType.Time) == true)
            {
                textValueBox.Visibility = Visibility.Collapsed;
                dateValueBox.Visibility = Visibility.Collapsed;
                listValueBox.Items.Clear();
                // Same layout as the date list, with "specific time..." at index 0 and "now" as
                // the only constant.
                listValueBox.Items.Add(new ListItem(FilterValueType.Time, "specific time..."));
                if (fieldType.Allows(ToOperators((VirtualOperator)op), FilterConstValue.Now))
                    listValueBox.Items.Add(new ListItem(FilterConstValue.Now, "now"));
                listValueBox.Visibility = Visibility.Visible;

                // A stored TimeSpan selects "specific time..."; a non-null value that matches no
                // entry also falls back to index 0. A null value leaves the freshly cleared list
                // without a selection.
                if (value is TimeSpan)
                {
                    listValueBox.SelectedIndex = 0;
                }
                else if (value != null)
                {
                    SelectListValue(value);
                    if (listValueBox.SelectedIndex < 0 && listValueBox.Items.Count > 0)
                    {
                        listValueBox.SelectedIndex = 0;
                    }
                }
            }
            else if (fieldType.Field == FilterField.State || fieldType.Field == FilterField.StateType || fieldType.Field == FilterField.Type || fieldType.Field == FilterField.RecurrenceReference || fieldType.Field == FilterField.Tag)
            {
                // Fields with a closed set of values get a list of names from the database or
                // fixed strings instead of a text box.
                textValueBox.Visibility = Visibility.Collapsed;
                dateValueBox.Visibility = Visibility.Collapsed;
                listValueBox.Items.Clear();

                if (fieldType.Field == FilterField.State)
                {
                    // States are listed in their configured order; the stored value is the state's
                    // name.
                    foreach (XWorkItemState state in Main.Db.WorkItemStates.OrderBy(x => x.Order))
                    {
                        listValueBox.Items.Add(new ListItem(state.Name, state.Name));
                    }
                }
                else if (fieldType.Field == FilterField.StateType)
                {
                    listValueBox.Items.Add(new ListItem("open", "open"));
                    listValueBox.Items.Add(new ListItem("progress", "progress"));
                    listValueBox.Items.Add(new ListItem("closed", "closed"));
                }
                else if (fieldType.Field == FilterField.Type)
                {
                    // Types are listed by level, highest first, then by name.
                    foreach (XWorkItemType type in Main.Db.WorkItemTypes.OrderByDescending(x => x.Level).ThenBy(x => x.Name))
                    {
                        listValueBox.Items.Add(new ListItem(type.Name, type.Name));
                    }
                }
                else if (fieldType.Field == FilterField.Tag)
                {
                    bool exists = false;
                    foreach (XTag tag in Main.Db.Tags.OrderBy(x => x.Name))
                    {
                        listValueBox.Items.Add(new ListItem(tag.Name, tag.Name));
                        // Tags are compared with the stored value case-insensitively to see
                        // whether it still names an existing tag.
                        if (Common.Common.Equals(tag.Name, value as string, StringComparison.CurrentCultureIgnoreCase))
                        {
                            exists = true;
                        }
                    }
                    if (exists == false)
                    {
                        // A stored tag name that no tag matches is inserted at the top with an
                        // "(unknown)" label, so reloading a filter keeps its value selectable.
                        if (string.IsNullOrEmpty(value as string) == false)
                            listValueBox.Items.Insert(0, new ListItem(value as string, (value as string) + " (unknown)"));
                    }
                }
                else if (fieldType.Field == FilterField.RecurrenceReference)
                {
                    // Recurrence references offer only constants, each shown when the field allows
                    // it for this operator.
                    if (fieldType.Allows(ToOperators((VirtualOperator)op), FilterConstValue.Null) == true)
                        listValueBox.Items.Add(new ListItem(FilterConstValue.Null, "null"));
                    if (fieldType.Allows(ToOperators((VirtualOperator)op), FilterConstValue.DueDate) == true)
                        listValueBox.Items.Add(new ListItem(FilterConstValue.DueDate, "due date"));
                    if (fieldType.Allows(ToOperators((VirtualOperator)op), FilterConstValue.EndDate) == true)
                        listValueBox.Items.Add(new ListItem(FilterConstValue.EndDate, "end date"));
                }

                // An empty list (for example no states in the database) is hidden, so
                // GetSelectedValue returns null and Validate reports an invalid value.
                if (listValueBox.Items.Count > 0)
                    listValueBox.Visibility = Visibility.Visible;
                else
                    listValueBox.Visibility = Visibility.Collapsed;

                if (listValueBox.Items.Count > 0)
                {
                    // Only a non-empty string is looked up; any other value, including a constant,
                    // ends on the first entry.
                    if (value != null && value is string && string.IsNullOrEmpty(value as string) == false)
                    {
                        SelectListValue(value);
                    }

                    if (listValueBox.SelectedIndex < 0 && listValueBox.Items.Count > 0)
                    {
                        listValueBox.SelectedIndex = 0;
                    }
                }
            }
            else if (fieldType.Allows(ToOperators((VirtualOperator)op), FilterValueType.String) == true)
            {
                dateValueBox.Visibility = Visibility.Collapsed;
                listValueBox.Visibility = Visibility.Collapsed;
                textValueBox.Visibility = Visibility.Visible;

                // The text is replaced only by a stored string, as in the generic search branch.
                if (value is string)
                {
                    textValueBox.Text = (string)value;
                }
            }
            else if (fieldType.Allows(ToOperators((VirtualOperator)op), FilterValueType.Number) == true)
            {
                dateValueBox.Visibility = Visibility.Collapsed;
                listValueBox.Visibility = Visibility.Collapsed;
                textValueBox.Visibility = Visibility.Visible;

                // Only numeric types are written back; Convert.ToString uses the current culture,
                // matching the double.TryParse calls that read the text.
                if (value is int || value is long || value is float || value is double)
                {
                    textValueBox.Text = Convert.ToString(value);
                }
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// The loop has no break, so the last entry with a matching field wins. Each entry's value
        /// is cast to FilterFieldType, so every item must hold one.
        /// </summary>
        private void SelectField(FilterField field)
        {
            for (int n = 0; n < fieldBox.Items.Count; n++)
            {
                if (((ListItem)fieldBox.Items[n]) != null && ((FilterFieldType)((ListItem)fieldBox.Items[n]).Value).Field == field)
                {
                    fieldBox.SelectedIndex = n;
                }
            }
        }

        /// <summary>
        /// Selects the first entry with the operator; if none matches, the selection is left
        /// unchanged.
        /// </summary>
        private void SelectOperator(VirtualOperator op)
        {
            for (int n = 0; n < operatorBox.Items.Count; n++)
            {
                if (((VirtualOperator)((ListItem)operatorBox.Items[n]).Value) == op)
                {
                    operatorBox.SelectedIndex = n;
                    break;
                }
            }
        }

        /// <summary>
        /// Matches strings case-insensitively and constants by equality. The "specific date..." and
        /// "specific time..." entries hold FilterValueType and never match, which is why callers
        /// select index 0 for DateTime and TimeSpan values.
        /// </summary>
        private void SelectListValue(object value)
        {
            for (int n = 0; n < listValueBox.Items.Count; n++)
            {
                object itemValue = ((ListItem)listValueBox.Items[n]).Value;
                if (itemValue is string && value is string && string.Compare((string)itemValue, (string)value, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    listValueBox.SelectedIndex = n;
                    break;
                }
                else if (itemValue is FilterConstValue && value is FilterConstValue && (FilterConstValue)itemValue == (FilterConstValue)value)
                {
                    listValueBox.SelectedIndex = n;
                    break;
                }
            }
        }

        /// <summary>
        /// Returns null when nothing is selected or the selected entry holds no value.
        /// </summary>
        protected FilterFieldType GetSelectedFieldType()
        {
            if (fieldBox.SelectedIndex >= 0)
            {
                ListItem listItem = (ListItem)fieldBox.SelectedValue;
                if (listItem.Value == null) return null;
                return (FilterFieldType)listItem.Value;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Generic search always reports Equal, even though its operator box is hidden; other
        /// fields need a visible box with a selection, or null is returned.
        /// </summary>
        private VirtualOperator? GetSelectedOperator()
        {
            FilterFieldType fieldType = GetSelectedFieldType();

            if (fieldType == null)
            {
                return null;
            }
            else if (fieldType.Field == FilterField.Find)
            {
                return VirtualOperator.Equal;
            }
            else if (operatorBox.Visibility == Visibility.Visible && operatorBox.SelectedIndex >= 0)
            {
                return (VirtualOperator)((ListItem)operatorBox.SelectedValue).Value;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the value from the visible editor, or null when none is visible, when the entry is
        /// not allowed, or when the text doesn't parse. GetFilter and Validate both rely on it.
        /// </summary>
        private object GetSelectedValue()
        {
            FilterFieldType fieldType = GetSelectedFieldType();
            VirtualOperator? op = GetSelectedOperator();

            if (fieldType == null)
            {
                return null;
            }
            else if (op == null)
            {
                return null;
            }
            else if (NeedsValue((VirtualOperator)op) == false)
            {
                return null;
            }
            else if (textValueBox.Visibility == Visibility.Visible)
            {
                // The text box is checked before the date picker and the list. In time mode both
                // the list and the text box are visible, so the typed time is read, not the
                // "specific time..." entry. Blank text becomes the Null constant when the field
                // allows it for this operator.
                if (string.IsNullOrWhiteSpace(textValueBox.Text) && fieldType.Allows(ToOperators((VirtualOperator)op), FilterConstValue.Null))
                    return FilterConstValue.Null;
                else if (fieldType.Allows(ToOperators((VirtualOperator)op), FilterValueType.String))
                    return textValueBox.Text;
                else if (fieldType.Allows(ToOperators((VirtualOperator)op), FilterValueType.Time))
                {
                    TimeSpan ts;
                    // "1:30" parses to 1 hour 30 minutes; "abc" gives null.
                    if (TimeSpan.TryParse(textValueBox.Text, out ts))
                    {
                        return ts;
                    }
                    return null;
                }
                else if (fieldType.Allows(ToOperators((VirtualOperator)op), FilterValueType.Number))
                {
                    double v;
                    if (double.TryParse(textValueBox.Text, out v))
                    {
                        return v;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else if (dateValueBox.Visibility == Visibility.Visible)
            {
                // The picker's date can itself be null when no date is picked.
                if (fieldType.Allows(ToOperators((VirtualOperator)op), FilterValueType.Date))
                    return dateValueBox.SelectedDate;
                else
                    return null;
            }
            else if (listValueBox.Visibility == Visibility.Visible)
            {
                if (listValueBox.SelectedIndex >= 0)
                {
                    // A constant is returned only if the field allows it for this operator, and a
                    // string only if strings are allowed. The "specific ..." entries match neither
                    // and give null.
                    object value = ((ListItem)listValueBox.SelectedValue).Value;
                    if (value is FilterConstValue && fieldType.Allows(ToOperators((VirtualOperator)op), (FilterConstValue)value))
                    {
                        return value;
                    }
                    else if (value is string && fieldType.Allows(ToOperators((VirtualOperator)op), FilterValueType.String))
                    {
                        return value;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }

        }

        #endregion

        #region Events

        /// <summary>
        /// Stores the new field, rebuilds the operator list and, for generic search, the value
        /// editor. Exceptions are shown through Main.Prompt.ShowError instead of leaving the
        /// handler.
        /// </summary>
        private void fieldBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (fieldBox.SelectedValue != null)
                    this.prevField = GetSelectedFieldType().Field;

                RefreshOperatorBox();
                // For other fields, RefreshOperatorBox changes the operator selection, which
                // raises operatorBox_SelectionChanged and rebuilds the value editor there. The
                // Find field hides the operator box, so no such event comes and the value
                // editor is rebuilt here.
                if (this.prevField == Filters.FilterField.Find)
                {
                    RefreshValueBox();
                }

                if (Changed != null)
                    Changed(this, new EventArgs());
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        /// <summary>
        /// Stores the operator only while the box shows a selection, then rebuilds the value editor
        /// for it.
        /// </summary>
        private void operatorBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (operatorBox.Visibility == Visibility.Visible && operatorBox.Items.Count > 0 && operatorBox.SelectedValue != null)
                    this.prevOperator = (VirtualOperator)GetSelectedOperator();
                RefreshValueBox();
                
                if (Changed != null)
                    Changed(this, new EventArgs());
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        /// <summary>
        /// Switches between the constant list, the date picker and the time text box when the list
        /// selection changes. The stored value is copied first, because showing an editor can raise
        /// its own change handler, which overwrites this.prevValue.
        /// </summary>
        void listValueBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                object prevValue = this.prevValue;

                // Returns without raising Changed while the list is hidden or empty.
                if (listValueBox.Visibility != Visibility.Visible || listValueBox.Items.Count <= 0)
                {
                    return;
                }

                object o = ((ListItem)listValueBox.SelectedValue).Value;
                if (o is FilterValueType && (FilterValueType)o == FilterValueType.Date)
                {
                    dateValueBox.Visibility = Visibility.Visible;
                    textValueBox.Visibility = Visibility.Collapsed;

                    if (prevValue is DateTime)
                    {
                        // Setting the date raises dateValueBox_SelectedDateChanged; the line below
                        // then leaves prevValue equal to the picker's date, null when no date was
                        // stored.
                        dateValueBox.SelectedDate = (DateTime)prevValue;
                    }
                    else
                    {
                        dateValueBox.SelectedDate = null;
                    }

                    this.prevValue = dateValueBox.SelectedDate;
                }
                else
                {
                    o = ((ListItem)listValueBox.SelectedValue).Value;
                    if (o is FilterValueType && (FilterValueType)o == FilterValueType.Time)
                    {
                        dateValueBox.Visibility = Visibility.Collapsed;
                        textValueBox.Visibility = Visibility.Visible;

                        if (prevValue is TimeSpan)
                        {
                            // A stored TimeSpan is shown in its default text form, such as
                            // "01:30:00", which TimeSpan.TryParse reads back.
                            textValueBox.Text = ((TimeSpan)prevValue).ToString();
                        }
                        else
                        {
                            textValueBox.Text = string.Empty;
                            this.prevValue = null;
                        }
                    }
                    else
                    {
                        dateValueBox.Visibility = Visibility.Collapsed;
                        textValueBox.Visibility = Visibility.Collapsed;

                        // Any other entry is itself the value, so a later rebuild can reselect it.
                        this.prevValue = ((ListItem)listValueBox.SelectedValue).Value;
                    }
                }

                if (Changed != null)
                    Changed(this, new EventArgs());
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        /// <summary>
        /// Whitespace-only text is stored as the Null constant; anything else is stored as the raw
        /// string, even for number or time fields.
        /// </summary>
        private void textValueBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(textValueBox.Text))
                {
                    this.prevValue = FilterConstValue.Null;
                }
                else
                {
                    this.prevValue = textValueBox.Text;
                }

                if (Changed != null)
                    Changed(this, new EventArgs());
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        /// <summary>
        /// Clearing the date stores the Null constant instead of null.
        /// </summary>
        private void dateValueBox_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (dateValueBox.SelectedDate == null)
                {
                    this.prevValue = FilterConstValue.Null;
                }
                else
                {
                    this.prevValue = dateValueBox.SelectedDate;
                }

                if (Changed != null)
                    Changed(this, new EventArgs());
            }
            catch (Exception ex)
            {
                Main.Prompt.ShowError(ex);
            }
        }

        #endregion

        #region Mapping

        /// <summary>
        /// Maps a stored filter to a VirtualOperator. The recurrent checks come first, so an Equal
        /// filter containing Recurrent becomes IsRecurrent, not Equal. An Equal filter with a null
        /// value becomes IsNull.
        /// </summary>
        private VirtualOperator ToVirtualOperator(Filters.UnaryFilter filter)
        {
            // Handle special constants
            if (filter.Operator == FilterOperator.Equal &&
                filter.Contains(FilterConstValue.Recurrent) == true)
            {
                return VirtualOperator.IsRecurrent;
            }
            else if (filter.Operator == FilterOperator.Different &&
                filter.Contains(FilterConstValue.Recurrent) == true)
            {
                return VirtualOperator.IsNotRecurrent;
            }
            else if (filter.Operator == FilterOperator.Equal &&
                filter.Value == null)
            {
                return VirtualOperator.IsNull;
            }
            else if (filter.Operator == FilterOperator.Different &&
                filter.Value == null)
            {
                return VirtualOperator.IsNotNull;
            }
            else if (filter.Operator == FilterOperator.Equal)
            {
                return VirtualOperator.Equal;
            }
            else if (filter.Operator == FilterOperator.Different)
            {
                return VirtualOperator.Different;
            }
            else if (filter.Operator == FilterOperator.Less)
            {
                return VirtualOperator.Less;
            }
            else if (filter.Operator == FilterOperator.LessEqual)
            {
                return VirtualOperator.LessEqual;
            }
            else if (filter.Operator == FilterOperator.Greater)
            {
                return VirtualOperator.Greater;
            }
            else if (filter.Operator == FilterOperator.GreaterEqual)
            {
                return VirtualOperator.GreaterEqual;
            }
            else
            {
                // Any other operator stops SetFilter with this exception.
                throw new InvalidOperationException("Filter not supported.");
            }
        }

        /// <summary>
        /// IsNull and IsRecurrent map to Equal and the Not variants map to Different, so Allows is
        /// always asked about a real operator.
        /// </summary>
        private FilterOperators ToOperators(VirtualOperator op)
        {
            if (op == VirtualOperator.Equal)
                return FilterOperators.Equal;
            else if (op == VirtualOperator.Different)
                return FilterOperators.Different;
            else if (op == VirtualOperator.Greater)
                return FilterOperators.Greater;
            else if (op == VirtualOperator.GreaterEqual)
                return FilterOperators.GreaterEqual;
            else if (op == VirtualOperator.Less)
                return FilterOperators.Less;
            else if (op == VirtualOperator.LessEqual)
                return FilterOperators.LessEqual;
            else if (op == VirtualOperator.IsNull || op == VirtualOperator.IsRecurrent)
                return FilterOperators.Equal;
            else if (op == VirtualOperator.IsNotNull || op == VirtualOperator.IsNotRecurrent)
                return FilterOperators.Different;
            else
                throw new ArgumentOutOfRangeException("Invalid operator.");
        }

        /// <summary>
        /// The four Is* operators carry their value in the operator, so no value editor is shown
        /// for them.
        /// </summary>
        protected bool NeedsValue(VirtualOperator op)
        {
            if (op == VirtualOperator.IsNull)
                return false;
            else if (op == VirtualOperator.IsNotNull)
                return false;
            else if (op == VirtualOperator.IsRecurrent)
                return false;
            else if (op == VirtualOperator.IsNotRecurrent)
                return false;
            else
                return true;
        }

        #endregion

        #region Validate

        /// <summary>
        /// Throws when the selection cannot form a rule; a missing field or operator passes without
        /// error.
        /// </summary>
        public void Validate()
        {
            FilterFieldType fieldType = GetSelectedFieldType();
            if (fieldType == null)
            {
                return;
            }

            VirtualOperator? op = GetSelectedOperator();
            if (op == null)
            {
                return;
            }

            if (NeedsValue((VirtualOperator)op) == false)
            {
                // A value-less operator is checked only against whether the field allows the plain
                // operator, with no constant.
                if (fieldType.Allows(ToOperators((VirtualOperator)op)) == false)
                {
                    throw new ApplicationException("Invalid rule for '" + fieldType.Field.ToString() + "'.");
                }
            }
            else
            {
                // Every other operator needs a value from GetSelectedValue; an unparsed number or
                // an unselected list entry gives null and fails here.
                if (GetSelectedValue() == null)
                {
                    throw new ApplicationException("Invalid value for '" + fieldType.Field.ToString() + "'.");
                }
            }
        }

        #endregion

        #region Remove

        /// <summary>
        /// Raises Removed and then Changed.
        /// </summary>
        private void removeButton_Click(object sender, RoutedEventArgs e)
        {
            if (Removed != null)
                Removed(this, new EventArgs());
            if (Changed != null)
                Changed(this, new EventArgs());
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            removeButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Leaving the grid onto the base panel keeps the button shown; Hidden, unlike Collapsed,
        /// keeps its layout space.
        /// </summary>
        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            if (basePanel.IsMouseOver)
            {
                return;
            }

            removeButton.Visibility = Visibility.Hidden;
        }

        #endregion

    }
}
