/*
 * A caller fills the public fields that describe a work item and then calls Update, which copies
 * them into the card's text elements, picks the date and priority styling, and reapplies the
 * selection look. Changing IsSelected only reruns AppearanceUpdate, so the text stays as the last
 * Update set it. CriticalPriority and WarningPriority are static, so one pair of thresholds
 * applies to every card.
 */
using System.Windows.Media;
using System;
using System.Windows;
using System.Windows.Controls;

namespace XPlan
{
	/// <summary>
	/// Interaction logic for Card.xaml
	/// </summary>
	public partial class Card : UserControl
	{
		public int WorkItemId;
		public KanbanSlice Slice;

		public const int MinBorderThickness = 1;
		public const int MaxBorderThickness = 5;

		/// <summary>
		/// Compared against the priority rounded to one decimal in Update; the critical threshold
		/// is tested first.
		/// </summary>
		public static float CriticalPriority;
		public static float WarningPriority;
		public string Code;
		public string ExternalCode;
		public string Type;
		public Color TypeColor;
		public string Parents;
		public string Title;
		public string Tags;
		public string HighlightedTags;
		/// <summary>
		/// Width of the coloured type frame. AppearanceUpdate subtracts it from a 7-unit inner
		/// margin, so with T = 1 the inner panel's horizontal margin is 6, and with T = 5 it is 2.
		/// </summary>
		public float TypeBorderThickness;
		public float Priority;
		public string Effort;
		public DateTime? StartDate;
		public DateTime? EndDate;
		public DateTime? DueDate;
		public bool extraDescription;
		public bool IsRecurrent;
		
		bool selected;
        public Card()
		{
			this.InitializeComponent();
		}

		public bool IsSelected 
		{
			get { return selected; }
			set
			{
				// Assigning the current value again does not redraw.
				if (value != selected)
				{
					selected = value;
					AppearanceUpdate();
				}
			}
		}
		protected void AppearanceUpdate()
		{
			if (selected)
			{
				borderPanel.Background = new SolidColorBrush(Color.FromRgb(0, 128, 255));
				borderPanel.Margin = new Thickness(0, 0, 0, 0);
				externalPanel.Background = new SolidColorBrush(Color.FromRgb(32, 244, 255));
				// The margins 4+T and 1+T equal the unselected border margin (4, 1) plus the
				// uniform type margin T, so the overall insets stay the same while the colours
				// switch to blue and cyan.
				externalPanel.Margin = new Thickness(4 + TypeBorderThickness, 1 + TypeBorderThickness, 4 + TypeBorderThickness, 1 + TypeBorderThickness);
				innerPanel.Margin = new Thickness(7.0 - TypeBorderThickness, 2, 7.0 - TypeBorderThickness, 2);
			}
			else
			{
				borderPanel.Background = new SolidColorBrush(Color.FromRgb(96, 96, 96));
				borderPanel.Margin = new Thickness(4, 1, 4, 1);
				externalPanel.Background = new SolidColorBrush(TypeColor);
				externalPanel.Margin = new Thickness(TypeBorderThickness);
				innerPanel.Margin = new Thickness(7.0 - TypeBorderThickness, 2, 7.0 - TypeBorderThickness, 2);
			}
		}

		public void Update()
		{
			CodeBox.Text = Code;
			UIHelper.SetOrCollapse(externalCodeBox, ExternalCode);
			TypeBox.Text = Type;
			if (IsRecurrent)
			{
				UIHelper.MakeVisible(recurrentIcon);
			}
			else
			{
				UIHelper.MakeCollapsed(recurrentIcon);
			}

			UIHelper.SetOrCollapse(ParentsBox, Parents);
			DescriptionBox.Text = Title;
			UIHelper.SetOrCollapse(TagsBox, Tags);
			UIHelper.SetOrCollapse(HighlightedTagsBox, HighlightedTags);
			// Shown and compared rounded to one decimal, so 7.96 displays as 8 and counts as 8 in
			// the threshold checks below.
			priorityBox.Text = Math.Round(Priority, 1).ToString();
			UIHelper.SetOrCollapse(effortBox, Effort);
			UIHelper.SetOrCollapse(startBox, StartDate.HasValue ? ">" + StartDate.Value.ToShortDateString() : "");
			string endDateStr;
			// With a due date, the end date is shown with a single "<" only when it falls before
			// the due date; otherwise the due date is shown with "<<". Without a due date, the end
			// date alone is shown, or an empty string is passed on.
			if (DueDate.HasValue)
			{
				if(EndDate.HasValue)
				{
					if(EndDate < DueDate)
					{
						endDateStr = "<" + EndDate.Value.ToShortDateString();
					}
					else
					{
						endDateStr = "<<" + DueDate.Value.ToShortDateString();
					}
				}
				else
				{
					endDateStr = "<<" + DueDate.Value.ToShortDateString();
				}
			}
			else
			{
				endDateStr = EndDate.HasValue ? "<" + EndDate.Value.ToShortDateString() : "";
			}
			UIHelper.SetOrCollapse(endBox, endDateStr);
			if (!string.IsNullOrEmpty(endDateStr))
			{
				// The text is red whenever a due date exists, even when it shows the earlier end
				// date.
				endBox.Foreground = DueDate .HasValue
						? new SolidColorBrush(Colors.Red)
						: new SolidColorBrush(Colors.DimGray); 
			}
			UIHelper.SetOrCollapse(extraBox, extraDescription ? "+" : "");

			// Reapplied here because TypeBorderThickness and TypeColor may have changed since the
			// last call.
			AppearanceUpdate();
			// Example: with CriticalPriority 8 and WarningPriority 5, a priority of 4.96 rounds to
			// 5.0 and gets the yellow badge, and 7.96 rounds to 8.0 and gets the red one.
			if (Math.Round(Priority, 1) >= CriticalPriority)
			{
				priorityBorder.Background = new SolidColorBrush(Colors.Red);
				priorityBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(96, 96, 96));
				priorityBorder.BorderThickness = new Thickness(1);
				priorityBorder.CornerRadius = new CornerRadius(4);
				priorityBox.Foreground = new SolidColorBrush(Colors.White);
				priorityBox.FontWeight = FontWeights.Bold;
			}
			else if (Math.Round(Priority, 1) >= WarningPriority)
			{
				priorityBorder.Background = new SolidColorBrush(Colors.Yellow);
				priorityBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(96, 96, 96));
				priorityBorder.BorderThickness = new Thickness(1);
				priorityBorder.CornerRadius = new CornerRadius(4);
				priorityBox.Foreground = new SolidColorBrush(Colors.Black);
				priorityBox.FontWeight = FontWeights.Normal;
			}
			else
			{
				// Below both thresholds the badge frame is invisible and only grey text remains.
				priorityBorder.Background = new SolidColorBrush(Colors.Transparent); 
				priorityBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
				priorityBorder.BorderThickness = new Thickness(0);
				priorityBorder.CornerRadius = new CornerRadius(0);
				priorityBox.Foreground = new SolidColorBrush(Colors.DimGray);
				priorityBox.FontWeight = FontWeights.Normal;
			}
		}

	}
}
