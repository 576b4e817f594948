/*
 * A WPF text box with a popup suggestion list. Each non-blank text change passes the text to the
 * TextSearch in Source, whose results fill the list, or a message shows when there are none or
 * more than 50. Arrow and page keys move the selection, Return or a click raises Selected and
 * clears the text, and Escape closes the popup. Moving the host window also closes the popup.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;


namespace XPlan
{
	public partial class PickBox : UserControl
	{
		public PickBox()
		{
			InitializeComponent();
			textBox.TextChanged += TextBox_TextChanged;
			textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
			textBox.PreviewKeyUp += TextBox_PreviewKeyUp;
			textBox.GotFocus += TextBox_GotFocus;
			list.PreviewMouseLeftButtonUp += List_PreviewMouseLeftButtonUp;
		}


		/// <summary>
		/// Marking the click handled keeps the ListBox's own click handling from running. Focus
		/// goes back to the text box so typing can continue.
		/// </summary>
		private void List_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
			Select();
			textBox.Focus();
		}

		private void TextBox_GotFocus(object sender, RoutedEventArgs e)
		{
			OnChange();
		}

		/// <summary>
		/// Escape and Return key-ups are handled too, matching their key-down handling.
		/// </summary>
		private void TextBox_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				e.Handled = true;
				return;
			}
			if (e.Key == Key.Return)
			{
				e.Handled = true;
			}
		}

		private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				popup.IsOpen = false;
				e.Handled = true;
				return;
			}
			// Key.Next is Page Down and moves ten rows, clamped to the last index. For example,
			// index 45 of 48 items gives Math.Min(55, 47) = 47.
			if (e.Key == Key.Down || e.Key == Key.Next)
			{
				if (popup.IsOpen)
				{
					if (data != null && data.Count > 0)
					{
						list.SelectedIndex = Math.Min(list.SelectedIndex + ((e.Key == Key.Next) ? 10 : 1), data.Count - 1);
					}
				}
				else if (!string.IsNullOrWhiteSpace(textBox.Text))
				{
					popup.IsOpen = true;
				}
				e.Handled = true;
				return;
			}
			// Key.Prior is Page Up. For example, index 3 gives Math.Max(-7, 0) = 0.
			if (e.Key == Key.Up || e.Key == Key.Prior)
			{
				if (popup.IsOpen && data != null && data.Count > 0)
				{
					list.SelectedIndex = Math.Max(list.SelectedIndex - ((e.Key == Key.Prior) ? 10 : 1), 0);
				}
				e.Handled = true;
				return;
			}
			if (e.Key == Key.Return)
			{
				Select();
				e.Handled = true;
			}
		}


		/// <summary>
		/// Nothing happens while there are no results. Selected is raised before the popup closes,
		/// so handlers can still read SelectedValue. Clearing the text then runs OnChange with
		/// blank text.
		/// </summary>
		void Select()
		{
			if (data != null && data.Count > 0)
			{
				this.Selected(this, new EventArgs());
				textBox.Text = "";
				textBox.Focus();
				data = null;
				popup.IsOpen = false;
			}
		}



		public string DisplayProperty
		{
			get
			{
				return displayPropertyName;
			}
			set
			{
				displayPropertyName = value;
				if (list.ItemTemplate == null)
				{
					list.DisplayMemberPath = value;
				}
			}
		}

		public string ValueProperty
		{
			get
			{
				return valuePropertyName;
			}
			set
			{
				valuePropertyName = value;
				list.SelectedValuePath = value;
			}
		}

		public TextSearch Source
		{
			get
			{
				return source;
			}
			set
			{
				source = value;
			}
		}

		/// <summary>
		/// Null while the popup is closed, or while the list is hidden because there were no
		/// matches or more than 50.
		/// </summary>
		public object SelectedValue
		{
			get
			{
				if (popup.IsOpen && list.IsVisible)
				{
					return list.SelectedValue;
				}
				return null;
			}
		}

		public DataTemplate ItemTemplate
		{
			get
			{
				return itemTemplate;
			}
			set
			{
				itemTemplate = value;
				// The template takes precedence over DisplayProperty, and WPF refuses both.
				if (value != null)
				{
					list.ClearValue(ItemsControl.DisplayMemberPathProperty);
				}
				list.ItemTemplate = value;
			}
		}


		private void Window_LocationChanged(object sender, EventArgs e)
		{
			popup.IsOpen = false;
		}

		private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			OnChange();
		}

		private void OnChange()
		{
			// Window.GetWindow only succeeds once the control is in a window, so the hook is made
			// on the first change. The flag is set even if no window was found, so it is never
			// retried.
			if (!initialized)
			{
				Window w = Window.GetWindow(this);
				if (w != null)
				{
					w.LocationChanged += Window_LocationChanged;
				}
				initialized = true;
			}
			if (!string.IsNullOrWhiteSpace(textBox.Text))
			{
				if (!popup.IsOpen)
				{
					popup.IsOpen = true;
				}
				data = source.GetResults(textBox.Text);
				if (data.Count == 0)
				{
					message.Text = "No elements found.";
					message.Visibility = Visibility.Visible;
					list.Visibility = Visibility.Hidden;
					return;
				}
				if (data.Count > 50)
				{
					message.Text = "More than 50 elements.";
					message.Visibility = Visibility.Visible;
					list.Visibility = Visibility.Hidden;
					return;
				}
				message.Text = "";
				list.ItemsSource = data;
				message.Visibility = Visibility.Hidden;
				list.Visibility = Visibility.Visible;
				// Layout is forced so the first row's container exists and can be marked selected.
				list.SelectedIndex = 0;
				list.ScrollIntoView(list.Items[0]);
				list.UpdateLayout();
				ListBoxItem lbi = (ListBoxItem)list.ItemContainerGenerator.ContainerFromIndex(0);
				lbi.IsSelected = true;
				return;
			}
			data = null;
			if (popup.IsOpen)
			{
				popup.IsOpen = false;
			}
		}

		private bool initialized = false;
		private TextSearch source;
		public DataTemplate itemTemplate;
		private string displayPropertyName;
		private string valuePropertyName;
		/// <summary>
		/// Current results. Null means nothing is selectable, and the key handlers and Select check
		/// for it.
		/// </summary>
		private IList data;
		public event EventHandler Selected;
	}
}
