/*
 * Shows a modal prompt with a message, optional details, one tone icon and up to four captioned
 * buttons, and reports which button ended it. Callers set the public fields and then call Show,
 * which hides every element whose text is empty, focuses the default button and blocks in
 * ShowDialog until the window closes. Mouse clicks, Return, Escape and closing the window all lead
 * to res, and CancelButton supplies the result when no button was chosen. Keyboard navigation
 * moves only among the buttons Show left visible, so Show must run before any key handling means
 * anything.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace XPlan
{
    /// <summary>
    /// Interaction logic for PromptWindow.xaml
    /// </summary>
    public partial class PromptWindow : Window
    {
        /// <summary>
        /// Show reads these display inputs once, and a null or empty caption collapses the matching
        /// element, so a button appears only if its text is set.
        /// </summary>
        public string Message;
        public string Details;
        public PromptTone Tone;
        public string Button1Text;
        public string Button2Text;
        public string Button3Text;
        public string Button4Text;
        /// <summary>
        /// Show returns this outcome, which stays None until a click, Return, Escape or the
        /// fallback in OnClosing assigns it.
        /// </summary>
        public PromptWindowResult res;
        /// <summary>
        /// 1-based number of the button whose result Escape and a plain window close produce; any
        /// other value disables that result, and OnClosing then refuses a close that has no chosen
        /// button.
        /// </summary>
        public int CancelButton;
        /// <summary>
        /// 1-based number of the button focused when the dialog opens; if that button is hidden or
        /// the number is outside 1..4, nothing is focused and Return does nothing until the arrow
        /// keys focus a button.
        /// </summary>
        public int DefaultButton;

        /// <summary>
        /// Number of the button last focused through TryFocusButton, 0 before any; Return picks
        /// this button and the arrow keys step from it.
        /// </summary>
        protected int focusedButton;

        public PromptWindow()
        {
            InitializeComponent();
        }

        public PromptWindowResult Show()
        {
            if (string.IsNullOrEmpty(this.Message))
                messageBox.Visibility = Visibility.Collapsed;
            else messageBox.Text = Message;

            if (string.IsNullOrEmpty(this.Details))
                detailsBox.Visibility = Visibility.Collapsed;
            else detailsBox.Text = Details;

            infoIcon.Visibility = Tone == PromptTone.Info ? Visibility.Visible : Visibility.Collapsed;
            errorIcon.Visibility = Tone == PromptTone.Error ? Visibility.Visible : Visibility.Collapsed;
            warningIcon.Visibility = Tone == PromptTone.Warning ? Visibility.Visible : Visibility.Collapsed;
            questionIcon.Visibility = Tone == PromptTone.Question ? Visibility.Visible : Visibility.Collapsed;
            finishedIcon.Visibility = Tone == PromptTone.Finished ? Visibility.Visible : Visibility.Collapsed;

            if (string.IsNullOrEmpty(this.Button1Text))
                button1.Visibility = Visibility.Collapsed;
            else button1.Content = Button1Text;

            if (string.IsNullOrEmpty(this.Button2Text))
                button2.Visibility = Visibility.Collapsed;
            else button2.Content = Button2Text;

            if (string.IsNullOrEmpty(this.Button3Text))
                button3.Visibility = Visibility.Collapsed;
            else button3.Content = Button3Text;

            if (string.IsNullOrEmpty(this.Button4Text))
                button4.Visibility = Visibility.Collapsed;
            else button4.Content = Button4Text;

            // Closes the application splash screen before the modal loop starts.
            Main.App.CloseSplash();

            // Focus is set only after the visibilities above are applied, because TryFocusButton
            // skips any button that is not Visible.
            TryFocusButton(DefaultButton);
            ShowDialog();

            // ShowDialog returns after the window has closed, and OnClosing cancels a close that
            // would leave res None unless CancelButton supplies a result.
            return res;
        }

        /// <summary>
        /// Reapplies DialogButtonStyle to every visible button, gives keyboard focus to the one
        /// numbered number and records it in focusedButton. If that button is hidden or number is
        /// outside 1..4, nothing gets focus and focusedButton keeps its old value.
        /// </summary>
        protected void TryFocusButton(int number)
        {
            for (int a = 1; a < 5; a++)
            {
                Button btn = GetButton(a);
                if(btn != null)
                {
                    if(number == a)
                    {
                        btn.Style = (Style)Main.App.FindResource("DialogButtonStyle");
                        btn.Focus();
                        focusedButton = number;
                    }
                    else
                    {
                        btn.Style = (Style)Main.App.FindResource("DialogButtonStyle");
                    }
                }
            }
        }

        /// <summary>
        /// Finds the next visible button after number, wrapping from 4 back to 1 and checking at
        /// most the three other positions. Example: with buttons 1 and 2 visible and number 2, it
        /// tries 3 and 4, wraps, and returns 1. If none is visible it still returns 1, which
        /// TryFocusButton ignores when button 1 is hidden, so focus stays put.
        /// </summary>
        protected int GetNextButtonNumber(int number)
        {
            int newn = number + 1;
            for(int a = 0; a < 3; a++)
            {
                if (newn > 4)
                    newn = 1;

                if (GetButton(newn) != null)
                    return newn;

                newn++;
            }
            return 1;
        }

        /// <summary>
        /// Works like GetNextButtonNumber but steps downward and wraps from 1 to 4; for number 1 it
        /// tries 4, 3, then 2.
        /// </summary>
        protected int GetPreviousButtonNumber(int number)
        {
            int newn = number - 1;
            for (int a = 0; a < 3; a++)
            {
                if (newn < 1)
                    newn = 4;
                if (GetButton(newn) != null)
                    return newn;

                newn--;
            }
            return 1;
        }

        /// <summary>
        /// Return chooses focusedButton and Escape chooses CancelButton, and each closes the window
        /// with that result. Right or Tab moves focus forward, and Left or Shift+Tab moves it
        /// backward. Return and Escape with no usable button fall through without reaching the base
        /// handler.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                if(focusedButton > 0)
                {
                    if (focusedButton == 1)
                        this.res = PromptWindowResult.Button1;
                    else if (focusedButton == 2)
                        this.res = PromptWindowResult.Button2;
                    else if (focusedButton == 3)
                        this.res = PromptWindowResult.Button3;
                    else if (focusedButton == 4)
                        this.res = PromptWindowResult.Button4;

                    e.Handled = true;
                    // Close triggers OnClosing, which finds res already set and lets the window
                    // close.
                    Close();
                    return;
                }
            }
            else if(e.Key == Key.Escape)
            {
                if(CancelButton > 0)
                {
                    if (CancelButton == 1)
                        this.res = PromptWindowResult.Button1;
                    else if (CancelButton == 2)
                        this.res = PromptWindowResult.Button2;
                    else if (CancelButton == 3)
                        this.res = PromptWindowResult.Button3;
                    else if (CancelButton == 4)
                        this.res = PromptWindowResult.Button4;

                    e.Handled = true;
                    Close();
                    return;
                }
            }
            else
            {
                if (e.Key == Key.Right || (e.Key == Key.Tab && !e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift)))
                {
                    FocusNextButton();
                    return;
                }

                if (e.Key == Key.Left || (e.Key == Key.Tab && e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift)))
                {
                    FocusPreviousButton();
                    return;
                }

                base.OnKeyUp(e);
            }
        }
        
        /// <summary>
        /// Returns the button for a 1-based number only while it is Visible, so collapsed buttons
        /// are skipped by focusing and navigation.
        /// </summary>
        protected Button GetButton(int number)
        {
            if (number == 1 && button1.Visibility == Visibility.Visible) return button1;
            if (number == 2 && button2.Visibility == Visibility.Visible) return button2;
            if (number == 3 && button3.Visibility == Visibility.Visible) return button3;
            if (number == 4 && button4.Visibility == Visibility.Visible) return button4;
            return null;
        }

      

        protected void FocusNextButton()
        {
            int nextn = GetNextButtonNumber(focusedButton);
            TryFocusButton(nextn);
        }

        protected void FocusPreviousButton()
        {
            int prevn = GetPreviousButtonNumber(focusedButton);
            TryFocusButton(prevn);
        }

        /// <summary>
        /// A close with no chosen result, such as from the title bar, takes the CancelButton
        /// result. When CancelButton is not 1..4, the close is cancelled and the dialog stays open
        /// until a button is chosen.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if(res == PromptWindowResult.None)
            {
                if(CancelButton == 1)
                {
                    res = PromptWindowResult.Button1;
                    return;
                }
                if (CancelButton == 2)
                {
                    res = PromptWindowResult.Button2;
                    return;
                }
                if (CancelButton == 3)
                {
                    res = PromptWindowResult.Button3;
                    return;
                }
                if (CancelButton == 4)
                {
                    res = PromptWindowResult.Button4;
                    return;
                }
                e.Cancel = true;
                return;
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// Each mouse handler records its button's result before calling Close, so OnClosing does
        /// not replace it with the cancel result.
        /// </summary>
        private void button2_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            res = PromptWindowResult.Button2;
            Close();
        }


        private void button1_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            res = PromptWindowResult.Button1;
            Close();
        }

        private void button3_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            res = PromptWindowResult.Button3;
            Close();
        }

        private void button4_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            res = PromptWindowResult.Button4;
            Close();
        }
    }
}
