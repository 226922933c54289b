/*
 * Lets the user activate a licence through the ILicence it is given. On load it shows a computer
 * ID, taken from the SMBIOS UUID when QlmHardware reports a virtual machine and from the first MAC
 * address otherwise. Activation sends the entered key, plus the computer key only in offline mode,
 * and shows any activation error. It then validates, reports the result and closes the window. The
 * remaining buttons copy the ID or open web pages whose addresses come from app settings with
 * built-in defaults.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using QlmLicenseLib;

using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Licensing;
using ELREVEX.Views.Utilities;


namespace ELREVEX.Views.Licensing
{
	/// <summary>
	/// Interaction logic for LicenceActivationView.xaml
	/// </summary>
	public partial class LicenceActivationView : Window
	{
		public ILicence Licence { get; }

		public LicenceActivationView(ILicence licence)
		{
			Licence = licence;
			InitializeComponent();
			Loaded += LicenceActivationView_Loaded;
		}

		private void LicenceActivationView_Loaded(object sender, RoutedEventArgs e)
		{
			QlmHardware qlmHardware = new QlmHardware();
			var computerId = qlmHardware.RunningOnVM() ? qlmHardware.GetSMBiosUUID() : qlmHardware.GetFirstMACAddress(true);
			ComputerIdTB.Text = computerId;
		}

		private void ActivationButton_OnClick(object sender, RoutedEventArgs e)
		{
			string error = "";
			// Online activation passes an empty computer key; the offline key box is read only
			// when OfflineRB is checked.
			String computerKey = OfflineRB.IsChecked.GetValueOrDefault() ? computerKeyTB.Text : "";
			Licence.Activate(activationTB.Text, computerKey, ref error);

			if (!String.IsNullOrWhiteSpace(error))
				MessageBox.Show(error, "License Activation");

			// error is passed again, and whatever it holds after validation is appended to the
			// result message.
			var valid = Licence.Validate(ref error);
			MessageBox.Show(valid ? $"License is valid. {error}" : $"License is not valid. {error}");
			Close();
		}

		private void CopyComputerIdButton_OnClick(object sender, RoutedEventArgs e)
		{
			var stripped = ComputerIdTB.Text.Replace(":", "");
			ClipboardHelper.SetText(ComputerIdTB.Text);
		}

		private void GetTrialKeyButton_OnClick(object sender, RoutedEventArgs e)
		{
			var url = Utils.SafeGetAppSetting("GetTrialLicenseURL", "https://vendor.example/get-bam/");
			try
			{
				// UseShellExecute lets the OS open the URL in the default browser instead of
				// trying to start it as a program. Failures are shown in a message box rather than
				// thrown.
				Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
			}
			catch (Exception ex)
			{
				MessageBox.Show("Could not reach trial license page. \n\t" + ex.Message);
			}
		}

		private void ReadMoreButton_OnClick(object sender, RoutedEventArgs e)
		{
			var url = Utils.SafeGetAppSetting("BamProductPageURL", "https://vendor.example/products/bob-analysis-module-bam/");
			try
			{
				Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
			}
			catch (Exception ex)
			{
				MessageBox.Show("Could not reach BAM page. \n\t" + ex.Message);
			}
		}

		private void ContactUsButton_OnClick(object sender, RoutedEventArgs e)
		{
			var url = Utils.SafeGetAppSetting("SupportSiteURL", "https://bob.vendor.example/customer-support/");
			try
			{
				Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
			}
			catch (Exception ex)
			{
				MessageBox.Show("Could not reach Contact page. \n\t" + ex.Message);
			}
		}
	}
}
