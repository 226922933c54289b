/*
 * Modal progress window driven by ProgressReportArgs that arrive either through the Progress
 * instance or through the shared ReportProgress composite command. Each report updates the message
 * and bar on the dispatcher. A cancelled or completed report closes the window after a one-second
 * pause. Closing the window by any other route cancels CancellationTokenSource, which callers
 * holding it can observe.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Progress;

namespace ELREVEX.Views.Dialogs
{
    /// <summary>
    ///     Interaction logic for ProgressReporterDialog.xaml
    /// </summary>
    public partial class ProgressReporterDialog
    {
        public ProgressReporterDialog()
        {
            InitializeComponent();

            Progress = new Progress<ProgressReportArgs>(OnProgressUpdate);
            
            CancellationTokenSource = new CancellationTokenSource();

            ReportProgressDelegate = new Prism.Commands.DelegateCommand<ProgressReportArgs>(OnProgressUpdate);
            
            // Registration makes reports sent through ViewCommands.ReportProgress reach this
            // dialog, and Closed removes the registration again.
            ViewCommands.ReportProgress.RegisterCommand(ReportProgressDelegate);

            Loaded += OnLoaded;
            Closing += OnClosing;
            Closed += (s, e) => ViewCommands.ReportProgress.UnregisterCommand(ReportProgressDelegate);
        }

        public Progress<ProgressReportArgs> Progress { get; set; }

        public CancellationTokenSource CancellationTokenSource { get; set; }

        public Prism.Commands.DelegateCommand<ProgressReportArgs> ReportProgressDelegate { get; set; }

        ~ProgressReporterDialog()
        {
            // Closed unregisters the delegate; while it is registered the composite command keeps
            // this dialog alive, so the finalizer cannot run before then.
            ViewCommands.ReportProgress.UnregisterCommand(ReportProgressDelegate);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // A cancellation that happened before the window loaded closes it right away.
            if (CancellationTokenSource.Token.IsCancellationRequested)
            {
                Close();
            }
        }

        private void OnClosing(object? sender, CancelEventArgs e)
        {
            CancellationTokenSource?.Cancel();
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnProgressUpdate(ProgressReportArgs args)
        {
            // Invoke runs the lambda on the UI thread and returns once the lambda reaches its
            // first await, so the one-second delays do not block the reporting thread.
            Dispatcher.Invoke(DispatcherPriority.Render, new Func<Task>(async () =>
            {
                if (args.Cancelled) CancellationTokenSource.Cancel();

                var token = CancellationTokenSource.Token;

                if (token.IsCancellationRequested)
                {
                    Closing -= OnClosing;

                    await Task.Delay(1000);
                    Close();
                }

                if (args.Completed)
                {
                    // Detached so that closing after a successful finish does not cancel the token
                    // that callers may still observe.
                    Closing -= OnClosing;
                    if (IsVisible)
                    {
                        DialogResult = true;
                        await Task.Delay(1000);
                        Close();
                    }
                }

                Cursor = Cursors.Wait;

                if (!string.IsNullOrEmpty(args.Message)) InformationTextBlock.Text = args.Message;

                if (args.IsIndeterminate)
                {
                    ProgressBar.IsIndeterminate = true;
                }
                else
                {
                    ProgressBar.IsIndeterminate = false;

                    if (args.Count > 0 && args.Total > 0)
                    {
                        InformationTextBlock.Text += $" - {args.Count}/{args.Total}";
                        // For example, Count 3 and Total 4 append " - 3/4" to the message and set
                        // Percent to 75. When either value is zero, the bar keeps the report's own
                        // Percent.
                        args.Percent = args.Count * 100 / args.Total;
                    }

                    ProgressBar.Value = args.Percent;
                }
            }));
        }
    }
}
