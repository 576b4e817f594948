/*
 * Edits one level of a boolean filter tree. An operator box chooses AND or OR, and filterPanel
 * holds UnaryFilterBox rules and nested GroupFilterBox groups. SetFilter picks the operator from
 * the root filter and flattens chained binary filters of that same kind into sibling children.
 * GetFilter rebuilds a tree by folding the children from the left with the selected operator.
 * Child Changed events bubble up as Changed except while SetFilter is loading. When a group loses
 * its last child it raises Removed if CanBeRemoved, which lets emptied groups cascade out of their
 * parents.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using XPlan.Filters;

namespace XPlan
{
    public partial class GroupFilterBox : UserControl
    {
        public event EventHandler Removed;
        public event EventHandler Changed;
        private bool canBeRemoved = true;
        /// <summary>
        /// While true, RuleChanged and GroupChanged ignore Changed events from children, so loading
        /// a filter does not look like an edit.
        /// </summary>
        private bool settingFilter = false;

        public GroupFilterBox()
        {
            InitializeComponent();
            operatorBox.Items.Add(new ListItem(FilterConnector.And, "All of (AND):"));
            operatorBox.Items.Add(new ListItem(FilterConnector.Or, "Any of (OR):"));
        }

        public void SetFilter(Filter filter)
        {
            settingFilter = true;
            // Any filter that is not an OrFilter, including a single unary rule, selects AND.
            if (filter is OrFilter)
                operatorBox.SelectedIndex = 1;
            else
                operatorBox.SelectedIndex = 0;
            // AddFilter decides on flattening from SelectedIndex, so the operator has to be set
            // before this call.
            AddFilter(filter);
            settingFilter = false;
        }

        /// <summary>
        /// Example with children A, B, C under OR: the result is OrFilter(OrFilter(A, B), C). A
        /// single child returns its own filter unchanged, and an empty panel returns null. Any
        /// child that is not a UnaryFilterBox is cast to GroupFilterBox.
        /// </summary>
        public Filter GetFilter()
        {
            Filter filter = null;
            foreach (UIElement actor in filterPanel.Children)
            {
                if (filter == null)
                {
                    if (actor is UnaryFilterBox)
                        filter = ((UnaryFilterBox)actor).GetFilter();
                    else
                        filter = ((GroupFilterBox)actor).GetFilter();
                }
                else
                {
                    if (operatorBox.SelectedIndex == 1)
                    {
                        if (actor is UnaryFilterBox)
                            filter = new OrFilter(filter, ((UnaryFilterBox)actor).GetFilter());
                        else
                            filter = new OrFilter(filter, ((GroupFilterBox)actor).GetFilter());
                    }
                    else
                    {
                        if (actor is UnaryFilterBox)
                            filter = new AndFilter(filter, ((UnaryFilterBox)actor).GetFilter());
                        else
                            filter = new AndFilter(filter, ((GroupFilterBox)actor).GetFilter());
                    }
                }
            }
            return filter;
        }

        public int Count
        {
            get
            {
                return filterPanel.Children.Count;
            }
        }

        public bool CanBeRemoved
        {
            get
            {
                return canBeRemoved;
            }
            set
            {
                canBeRemoved = value;
            }
        }

        private void AddFilter(Filter filter)
        {
            // A null operand adds nothing, which is how a binary filter built with null operands
            // becomes an empty group.
            if (filter == null)
                return;
            if (filter is UnaryFilter)
            {
                var box = new UnaryFilterBox();
                box.SetFilter(filter as UnaryFilter);
                box.Margin = new Thickness(0, 8, 0, 0);
                box.Removed += RuleRemoved;
                box.Changed += RuleChanged;
                filterPanel.Children.Add(box);
            }
            else
            {
                // Example in an AND group: And(And(A, B), Or(C, D)) yields rules A and B, plus a
                // nested OR group holding C and D.
                if ((filter is AndFilter) && (operatorBox.SelectedIndex == 0))
                {
                    AddFilter(((BinaryFilter)filter).Filter1);
                    AddFilter(((BinaryFilter)filter).Filter2);
                }
                else
                {
                    if ((filter is OrFilter) && (operatorBox.SelectedIndex == 1))
                    {
                        AddFilter(((BinaryFilter)filter).Filter1);
                        AddFilter(((BinaryFilter)filter).Filter2);
                    }
                    else
                    {
                        // The nested group loads its filter before this group subscribes to it, so
                        // loading it does not reach RuleChanged or GroupChanged here.
                        var box = new GroupFilterBox();
                        box.SetFilter(filter);
                        box.Margin = new Thickness(0, 8, 0, 0);
                        box.Removed += GroupRemoved;
                        box.Changed += GroupChanged;
                        filterPanel.Children.Add(box);
                    }
                }
            }
        }

        /// <summary>
        /// Only Removed may be raised here, not Changed. The parent's GroupRemoved then drops this
        /// group and repeats the same check one level up.
        /// </summary>
        private void RuleRemoved(object sender, EventArgs e)
        {
            filterPanel.Children.Remove((UnaryFilterBox)sender);
            if (CanBeRemoved)
                if (Count <= 0)
                    if (Removed != null)
                        Removed(this, new EventArgs());
        }

        private void RuleChanged(object sender, EventArgs e)
        {
            if (!settingFilter)
                if (Changed != null)
                    Changed(this, new EventArgs());
        }

        private void GroupRemoved(object sender, EventArgs e)
        {
            filterPanel.Children.Remove((GroupFilterBox)sender);
            if (CanBeRemoved)
                if (Count <= 0)
                    if (Removed != null)
                        Removed(this, new EventArgs());
        }

        private void GroupChanged(object sender, EventArgs e)
        {
            if (!settingFilter)
                if (Changed != null)
                    Changed(this, new EventArgs());
        }

        private void removeButton_Click(object sender, RoutedEventArgs e)
        {
            // Removed goes first so the parent drops this box, and Changed follows. This fires
            // regardless of CanBeRemoved; the button is simply hidden when removal is not allowed.
            if (Removed != null)
                Removed(this, new EventArgs());
            if (Changed != null)
                Changed(this, new EventArgs());
        }

        private void addRuleButton_Click(object sender, RoutedEventArgs e)
        {
            // A new rule starts as Title equal to an empty string.
            AddFilter(new EqualFilter(FilterField.Title, ""));
            if (Changed != null)
                Changed(this, new EventArgs());
        }

        private void addGroupButton_Click(object sender, RoutedEventArgs e)
        {
            // The nested group takes the opposite operator. A filter of the same kind would be
            // flattened into this group and, with null operands, would add nothing.
            if (operatorBox.SelectedIndex == 0)
                AddFilter(new OrFilter(null, null));
            else
                AddFilter(new AndFilter(null, null));
            if (Changed != null)
                Changed(this, new EventArgs());
        }

        private void Grid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The action buttons appear only while the pointer is over the grid, and the remove
            // button only if the group can be removed.
            if (canBeRemoved)
                removeButton.Visibility = Visibility.Visible;
            else
                removeButton.Visibility = Visibility.Hidden;
            addRuleButton.Visibility = Visibility.Visible;
            addGroupButton.Visibility = Visibility.Visible;
        }

        private void Grid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            removeButton.Visibility = Visibility.Hidden;
            addRuleButton.Visibility = Visibility.Hidden;
            addGroupButton.Visibility = Visibility.Hidden;
        }

        public void Validate()
        {
            // Recurses through nested groups so every rule box in the subtree is validated.
            foreach (UIElement actor in filterPanel.Children)
            {
                if (actor is UnaryFilterBox)
                    ((UnaryFilterBox)actor).Validate();
                else if (actor is GroupFilterBox)
                    ((GroupFilterBox)actor).Validate();
            }
        }

    }
}
