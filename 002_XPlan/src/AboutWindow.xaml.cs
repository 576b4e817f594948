using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using System.Reflection;


namespace XPlan
{
	public partial class AboutWindow : Window
	{		
		protected WindowHelper helper;

		public AboutWindow()
		{
			InitializeComponent();
			helper = new WindowHelper(this);

			RefreshLicenseInfo();

			releaseBox.Text = ReleaseVersion.GetAssemblyVersion().ToString();
			
			object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyCopyrightAttribute), true);
			if (attributes.Length > 0)
			{
				copyrightBox.Text = ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
			}

			Main.App.CloseSplash();
		}

		protected void RefreshLicenseInfo()
		{
			bool invalidLicense = false;
			// The license group is a bit mask that must share at least one bit with
			// App.allowedGroups. For example, allowedGroups 0b0110 and group 0b0001 AND to 0, so
			// the license is invalid.
			if ((App.allowedGroups & Main.License.GetGroup()) == 0)
			{
				invalidLicense = true;
			}

			string licenseState = "";
			if (invalidLicense)
			{
				licenseState = "Invalid license";
				addLicenseButton.Visibility = Visibility.Visible;
			}
			else if (Main.License.HasLicense())
			{
				if (Main.License.IsWriteExpired())
				{
					licenseState = "License expired";
					addLicenseButton.Visibility = Visibility.Visible;
				}
				else
				{
					licenseState = "Active license";
					addLicenseButton.Visibility = Visibility.Collapsed;
				}
			}
			else
			{
				if (Main.License.IsWriteExpired())
				{
					licenseState = "Evaluation period expired";
				}
				else
				{
					licenseState = "Evaluation license";
				}
				addLicenseButton.Visibility = Visibility.Visible;
			}

			if (Main.License.HasLicense())
			{
				removeLicenseButton.Visibility = Visibility.Visible;
			}
			else
			{
				removeLicenseButton.Visibility = Visibility.Collapsed;
			}

			licenseStateBox.Text = licenseState;
			// Red covers the same two failure cases as above: no longer writable, or a group that
			// is not allowed.
			if (Main.License.IsWriteExpired() || (App.allowedGroups & Main.License.GetGroup()) == 0)
			{
				licenseStateBox.Foreground = new SolidColorBrush(Colors.Red);
			}
			else
			{
				licenseStateBox.Foreground = new SolidColorBrush(Colors.Black);
			}

			var upgradeFilter = Main.License.GetUpgradeFilter();
			// The order of these branches decides which text wins. An invalid license or one with
			// no expiry date hides the box. A read-expired license shows "Expired on …". A
			// write-expired license shows the read-only days left when it has them. A writable
			// license that cannot write after expiry shows its date and days left. Anything else,
			// such as a license that can still write after expiry, hides the box.
			if (invalidLicense)
			{
				expiryBox.Visibility = Visibility.Collapsed;
			}
			else if (Main.License.GetExpiryDate() == null)
			{
				expiryBox.Visibility = Visibility.Collapsed;
			}
			else if (Main.License.IsReadExpired())
			{
				expiryBox.Text = "Expired on " + Main.License.GetExpiryDateString();
				expiryBox.Visibility = Visibility.Visible;
			}
			else if ((Main.License.IsWriteExpired() && Main.License.GetReadRemainingDays() == null) || (Main.License.IsWriteExpired() && Main.License.IsReadExpired()))
			{
				expiryBox.Visibility = Visibility.Collapsed;
			}
			else if (Main.License.IsWriteExpired() && !Main.License.IsReadExpired())
			{
				expiryBox.Text = Main.License.GetReadRemainingDays().GetValueOrDefault() + " read-only day/s left";
				expiryBox.Visibility = Visibility.Visible;
			}
			else if (!Main.License.IsWriteExpired() && !Main.License.CanWriteAfterExpiry())
			{
				expiryBox.Text = "Expiry date: " + Main.License.GetExpiryDateString() + " (" + Main.License.GetRemainingDays().GetValueOrDefault() + " day/s left)";
				expiryBox.Visibility = Visibility.Visible;
			}
			else
			{
				expiryBox.Visibility = Visibility.Collapsed;
			}

			string maxItemsText = "";
			// A failure while counting work items only hides the box, so the window still opens.
			// Example: max 500 with 120 items stored gives "Max work items: 500 (380 remaining)".
			try
			{
				if (!invalidLicense && Main.License.GetMaxItems() > 0 && Main.IsDatabaseOpen())
				{
					maxItemsText = "Max work items: " + Main.License.GetMaxItems() + " (" + (Main.License.GetMaxItems() - Main.GetTotalWorkItems()) + " remaining)";
					maxItemsBox.Text = maxItemsText;
					maxItemsBox.Visibility = Visibility.Visible;
				}
				else
				{
					maxItemsBox.Visibility = Visibility.Collapsed;
				}
			}
			catch
			{
				maxItemsBox.Visibility = Visibility.Collapsed;
			}

			// The key entry panel opens on its own when the license is invalid or no longer allows
			// writing.
			SetAskLicenceVisibility(invalidLicense || Main.License.IsWriteExpired());
		}

		/// <summary>
		/// True shows the purchase box and the key entry panel and hides the modify panel; false
		/// does the opposite. Focus goes to the key box so the user can type straight away.
		/// </summary>
		protected void SetAskLicenceVisibility(bool visibility)
		{
			purchaseBox.Visibility = visibility ? Visibility.Visible : Visibility.Collapsed;
			modifyLicensePanel.Visibility = visibility ? Visibility.Collapsed : Visibility.Visible;
			addLicensePanel.Visibility = visibility ? Visibility.Visible : Visibility.Collapsed;
			if (visibility)
			{
				licenseKeyBox.Focus();
			}
		}

		private void addLicenseButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				SetAskLicenceVisibility(true);
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}

		private void removeLicenseButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// If the user declines, the method returns and the license stays as it was.
				if (!Main.Prompt.AskWarningConfirmation("The current license will be removed.\n\rDo you confirm?", PromptAction.Cancel))
				{
					return;
				}

				Main.License.RemoveLicenseKey();
				RefreshLicenseInfo();
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}

		private void confirmLicenceButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				ConfirmLicense();
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
				// Focus goes back to the key box so the rejected key can be corrected, but only
				// while the box is visible.
				if (licenseKeyBox.Visibility == Visibility.Visible)
				{
					licenseKeyBox.Focus();
				}
			}
		}

		/// <summary>
		/// Shared by the confirm button and the Enter key. Errors from SetLicenseKey pass up to
		/// those callers, which show them. On success the refresh also closes the entry panel if
		/// the license now allows writing.
		/// </summary>
		private void ConfirmLicense()
		{
			Main.License.SetLicenseKey(licenseKeyBox.Text);
			RefreshLicenseInfo();
		}

		private void cancelLicenceButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				SetAskLicenceVisibility(false);
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			// Pairs with the CloseSplash call in the constructor.
			Main.App.AllowSplash();
		}

		private void xPlanLink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			try
			{
				// UseShellExecute opens the URL in the default browser. Handled stops the
				// hyperlink from trying to navigate itself.
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
				e.Handled = true;
			}
			catch(Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}

		private void icon8Link_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			try
			{
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
				e.Handled = true;
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}

		private void purchaseLink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			try
			{
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
				e.Handled = true;
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
			}
		}

		private void licenseKeyBox_KeyUp(object sender, KeyEventArgs e)
		{
			try
			{
				// Enter confirms the key just like the confirm button.
				if (e.Key == Key.Return)
				{
					e.Handled = true;
					ConfirmLicense();
				}
			}
			catch (Exception ex)
			{
				Main.Prompt.ShowError(ex);
				if (licenseKeyBox.Visibility == Visibility.Visible)
				{
					licenseKeyBox.Focus();
				}
			}
		}
	}
}
