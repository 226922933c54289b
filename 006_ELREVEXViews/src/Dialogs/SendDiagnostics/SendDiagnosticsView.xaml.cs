/*
 * Mails a diagnostics package built from the user's message and optional reply address. It
 * attaches the current UTC day's Mag and Gps log files, the executable's config file and a
 * generated system and Mag state report. EmailDiagnosticInfo builds the message, creates a
 * per-send SmtpClient with SSL and credentials from app settings, and starts SendAsync.
 * MailClient_SendCompleted later clears the state and disposes the client and message. MailClient
 * and IsSending are shared by the send button, the completion handler and the Closing handler, and
 * UpdateUI turns IsSending into the busy animation, status text and button label.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ClickOnceHelpers;
using ELREVEX.Infrastructure.Crypto;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Logging;
using ELREVEX.Model;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ELREVEX.Views.Dialogs.SendDiagnostics
{
    public partial class SendDiagnosticsView : Window, ISendDiagnosticsView
    {
        /// <summary>
        /// Looked up once in the constructor; UpdateUI starts it while sending and stops it
        /// afterwards.
        /// </summary>
        Storyboard BusyStoryBoard;
        /// <summary>
        /// True from a successful SendAsync start until SendCompleted runs, so the send button acts
        /// as Cancel during that time.
        /// </summary>
        bool IsSending;
        /// <summary>
        /// Created anew for each send and disposed and cleared in the completion handler or in the
        /// failure path, so it is non-null only around a send.
        /// </summary>
        SmtpClient MailClient;

        public SendDiagnosticsView(IMag mag)
        {
            InitializeComponent();

            Mag = mag;

            // On close, a send still in progress is cancelled and its client disposed.
            this.Closing += new System.ComponentModel.CancelEventHandler(SendDiagnosticsView_Closing);
            BusyStoryBoard = (Storyboard)this.TryFindResource("StoryboardBusy");
        }

        private IMag Mag { get; set; }

        void SendDiagnosticsView_Closing(object sender, CancelEventArgs e)
        {
            if (MailClient != null &&
                IsSending)
            {
                MailClient.SendAsyncCancel();
                MailClient.Dispose();
            }
        }

        /// <summary>
        /// While sending, a click only requests cancellation. IsSending and the UI stay as they are
        /// until SendCompleted arrives with Cancelled set and UpdateUI shows "Cancelled.".
        /// </summary>
        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsSending)
            {
                if (MailClient != null)
                {
                    MailClient.SendAsyncCancel();

                    // Wait for the SendCompleted event
                }
            }
            else
            {
                EmailDiagnosticInfo();
            }
        }

        /// <summary>
        /// Any exception while building or starting the send is caught below. Setup order matters:
        /// IsSending is set only after SendAsync returns, so a failure anywhere earlier leaves it
        /// false and the window stays ready to send.
        /// </summary>
        void EmailDiagnosticInfo()
        {
            MailMessage msg = null;
            try
            {
                // Get BOB's App.config settings
                string smtpServer = Utils.SafeGetAppSetting("BOBSupport.SmtpServer", "smtp.googlemail.com");
                // A non-numeric port setting makes Convert.ToInt32 throw a FormatException, which
                // the catch reports to the user.
                int smtpPort = Convert.ToInt32(Utils.SafeGetAppSetting("BOBSupport.SmtpPort", "465"));
                string smtpAccount = Utils.SafeGetAppSetting("BOBSupport.SmtpAccount", "support@vendor.example");

                string toAccount = Utils.SafeGetAppSetting("BOBSupport.DiagnosticsToAccount", "support@vendor.example");
                string fromAccount = Utils.SafeGetAppSetting("BOBSupport.DiagnosticsFromAccount", "BOB@vendor.example");

                // Construct the message
                MailAddress toAddress = new MailAddress(toAccount);
                MailAddress fromAddress = new MailAddress(fromAccount);
                msg = new MailMessage(fromAddress, toAddress);
                msg.Sender = fromAddress;
                // An empty reply box falls back to the from address. Text that is not a valid
                // address makes MailAddress throw, and the send is aborted with a message box.
                msg.ReplyToList.Add(string.IsNullOrEmpty(ReplyAddressTB.Text) ? fromAddress : new MailAddress(ReplyAddressTB.Text));
                msg.Subject = string.Format("Diagnostic information from {0} on {1}", Environment.GetEnvironmentVariable("USERNAME"), Environment.MachineName);
                msg.Body = BodyText.Text;
                // OpenLog throws if the current day's log file does not exist, so a missing Mag or
                // Gps log stops the whole send.
                msg.Attachments.Add(new Attachment(OpenLog("Mag"), "MagLog.txt"));
                msg.Attachments.Add(new Attachment(OpenLog("Gps"), "GpsLog.txt"));
                // The config file is opened read-only with FileShare.ReadWrite, so it can be read
                // even while other handles have it open for writing.
                msg.Attachments.Add(new Attachment(new FileStream(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.CurrentConfiguration.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite),
                                                  "AppConfig.txt"));
                // The report text is attached from an in-memory stream, so no temporary file is
                // written.
                msg.Attachments.Add(new Attachment(new MemoryStream(GetSystemInfo().ToAsciiByteArray()),
                                                   "SystemInfo.txt"));

                // A new client is created for every send because the completion and failure paths
                // dispose the previous one.
                MailClient = new SmtpClient(smtpServer, smtpPort);
                MailClient.EnableSsl = true;

                // Decrypt password and send credentials to SMTP server
                string encryptedPassword = Utils.SafeGetAppSetting("BOBSupport.Code", "");
                string password = Crypto.AppPassword;

                // The SMTP password is not kept in plain form in the settings; it is decrypted
                // here with DecryptStringAES using Crypto.AppPassword as the key.
                string sp = Crypto.DecryptStringAES(encryptedPassword, password);

                MailClient.Credentials = new NetworkCredential(smtpAccount, sp);
                MailClient.Timeout = 60000; // 60 Seconds                
                MailClient.SendCompleted += new SendCompletedEventHandler(MailClient_SendCompleted);
                // The message is passed as the user token so the completion handler can dispose
                // it; disposing a MailMessage also disposes its attachments and their open
                // streams.
                MailClient.SendAsync(msg, userToken: msg);
                IsSending = true;
                UpdateUI();
            }
            catch (Exception exc)
            {
                // The failure path undoes the partial setup: it unhooks and disposes the client,
                // then disposes the message if it was created, along with any attachments already
                // added.
                if (MailClient != null)
                {
                    // Complete cleanup.
                    MailClient.SendCompleted -= new SendCompletedEventHandler(MailClient_SendCompleted);
                    MailClient.Dispose();
                    MailClient = null;
                }
                msg?.Dispose();
                IsSending = false;
                MessageBox.Show("Error while sending diagnostic information.\n" + exc.Message);
            }
        }

        /// <summary>
        /// SendAsync raises SendCompleted through the synchronization context captured at the call,
        /// so this runs on the UI thread and may update controls. The UI is refreshed first, then
        /// the client and message are released.
        /// </summary>
        void MailClient_SendCompleted(object sender, AsyncCompletedEventArgs e)
        {
            IsSending = false;
            UpdateUI(e);
            MailClient.SendCompleted -= new SendCompletedEventHandler(MailClient_SendCompleted);
            MailClient.Dispose();
            MailClient = null;
            (e.UserState as MailMessage)?.Dispose();
        }

        /// <summary>
        /// Builds a plain-text report of lines such as "  Processor Count: 8". It covers machine,
        /// OS, runtime and process facts, deployment and assembly versions, and the Mag state at
        /// the end.
        /// </summary>
        private string GetSystemInfo()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("Environment info for " + Environment.MachineName);
            sb.AppendLine("-------------------------------------------------");
            sb.AppendLine("  Time (UTC): " + DateTime.UtcNow.ToString());
            sb.AppendLine("  OS Version: " + Environment.OSVersion?.ToString());
            sb.AppendLine("  Is 64 Bit Operating System: " + Environment.Is64BitOperatingSystem.ToString());
            sb.AppendLine("  Version: " + Environment.Version?.ToString());
            sb.AppendLine("  Is 64 Bit Process: " + Environment.Is64BitProcess.ToString());
            sb.AppendLine("  Processor Count: " + Environment.ProcessorCount.ToString());
            sb.AppendLine("  Working Set: " + Environment.WorkingSet.ToString());
            sb.AppendLine("  System Page Size: " + Environment.SystemPageSize.ToString());

            Version appVersion = ApplicationDeployment.CurrentDeployment.CurrentVersion;
            string assemblyVersion = System.Windows.Application.ResourceAssembly.GetName().Version?.ToString();
            sb.AppendLine("  Application Version: " + appVersion?.ToString());
            sb.AppendLine("  Assembly Version: " + assemblyVersion);
            sb.AppendLine("------------------------------------------------");
            sb.AppendLine("\n\nMag State:");
            sb.AppendLine("------------------------------------------------");
            sb.AppendLine(GetMagState());

            return sb.ToString();
        }

        /// <summary>
        /// Never throws: a serialization failure becomes text in the report, so the diagnostics can
        /// still be sent.
        /// </summary>
        private string GetMagState()
        {
            try
            {
                return Mag.ToXmlString();
            }
            catch (Exception exc)
            {
                return "Failed to serialze mag." + exc.Message;                
            }
        }

        /// <summary>
        /// Called with no argument when a send starts and with the completion result when it ends.
        /// Cancellation is checked before Error, so a cancelled send shows "Cancelled." even if an
        /// error is also set. A call with no completion info while not sending shows "Unexpected
        /// end.".
        /// </summary>
        private void UpdateUI(AsyncCompletedEventArgs completionInfo = null)
        {
            if (IsSending)
            {
                BusyStoryBoard.Begin();
                StatusTB.Text = "Sending...";
                SendButton.Content = "Cancel";
            }
            else
            {
                BusyStoryBoard.Stop();
                BusyWidget.Visibility = Visibility.Hidden;
                SendButton.Content = "Send";

                if (completionInfo != null)
                {
                    if (completionInfo.Cancelled)
                    {
                        StatusTB.Text = "Cancelled.";
                    }
                    else if (completionInfo.Error != null)
                    {
                        StatusTB.Text = "Error sending: " + completionInfo.Error.Message;
                    }
                    else
                    {
                        StatusTB.Text = "Message sent.";
                    }
                }
                else
                {
                    StatusTB.Text = "Unexpected end.";
                }
            }
        }

        private FileStream OpenLog(string deviceName)
        {
            // The Logger's file for the device on the current UTC day, for example "Mag" gives
            // <log folder>\Mag_2024-03-05.log; a missing file throws FileNotFoundException.
            string logPath = Logger.BuildLogFilePath(deviceName, DateTime.UtcNow);
            // FileShare.ReadWrite lets the file be read while the logger still has it open for
            // writing.
            return new FileStream(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        /// <summary>
        /// Explicit interface implementation that opens the window modelessly through Window.Show.
        /// </summary>
        void ISendDiagnosticsView.Show()
        {
            base.Show();
        }
    }
}
