/*
 * Runs a queue of actions one after another on thread-pool threads while a modal progress window
 * stays open. It closes the window with DialogResult true once every action succeeds, or false
 * after a cancellation or failure. Callers queue actions with QueueOperation before showing the
 * window, and the Loaded handler drains the queue. Operations report through Progress, which
 * updates Percent and Information, bound through DataContext. The shared CancellationTokenSource
 * is cancelled by the Cancel button and by any close, so operations should watch its token.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using Errors = ELREVEX.Infrastructure.Events.Errors;

namespace ELREVEX.Views.Dialogs;

public partial class ModalProgressDialog : Window
{
    /// <summary>
    /// Changes to DialogTitle are copied into Window.Title by the change callback.
    /// </summary>
    public static readonly DependencyProperty DialogTitleProperty =
        DependencyProperty.Register("DialogTitle", typeof(string), typeof(ModalProgressDialog),
            new FrameworkPropertyMetadata("Progress", OnDialogTitleChanged));

    public string DialogTitle
    {
        get => (string)GetValue(DialogTitleProperty);
        set => SetValue(DialogTitleProperty, value);
    }
    static void OnDialogTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ModalProgressDialog)d).OnDialogTitleChanged(e);
    }
    protected virtual void OnDialogTitleChanged(DependencyPropertyChangedEventArgs e)
    {
        Title = (string)e.NewValue;
    }

    public static readonly DependencyProperty CaptionProperty =
        DependencyProperty.Register("Caption", typeof(string), typeof(ModalProgressDialog),
            new FrameworkPropertyMetadata(" "));
    public string Caption
    {
        get => (string)GetValue(CaptionProperty);
        set => SetValue(CaptionProperty, value);
    }
        
    public static readonly DependencyProperty PercentProperty =
        DependencyProperty.Register("Percent", typeof(double), typeof(ModalProgressDialog),
            new FrameworkPropertyMetadata((double)0,new PropertyChangedCallback(OnPercentChanged)));
    public double Percent
    {
        get => (double)GetValue(PercentProperty);
        set => SetValue(PercentProperty, value);
    }
    static void OnPercentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ModalProgressDialog)d).OnPercentChanged(e);
    }
    /// <summary>
    /// Empty hook that derived windows can override to react to Percent changes.
    /// </summary>
    protected virtual void OnPercentChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    public static readonly DependencyProperty InformationProperty =
        DependencyProperty.Register("Information", typeof(string), typeof(ModalProgressDialog),
            new FrameworkPropertyMetadata(""));
    public string Information
    {
        get => (string)GetValue(InformationProperty);
        set => SetValue(InformationProperty, value);
    }

    public IProgress<ProgressEventArgs> Progress { get; }
    public CancellationTokenSource CancellationTokenSource { get; }

    private readonly List<Action> _operationsList = new();

    public ModalProgressDialog()
    {
        InitializeComponent();
        DataContext = this;
        // Progress<T> posts each report to the synchronization context captured here, so reports
        // made from worker threads reach UpdatePercent on the thread that built the window.
        Progress = new Progress<ProgressEventArgs>(UpdatePercent);
        CancellationTokenSource = new CancellationTokenSource();
        Loaded += ProgressDialog_Loaded;
        Closing += ModalProgressDialog_Closing;
    }

    ~ModalProgressDialog()
    {
        CancellationTokenSource?.Dispose();
    }

    private async void ProgressDialog_Loaded(object sender, EventArgs e)
    {
        try
        {
            CancellationTokenSource?.Token.ThrowIfCancellationRequested();
            
            foreach (var operation in _operationsList)
            {
                // Report cleared progress
                Progress.Report(new ProgressEventArgs("", 0));
                
                // Passing the token to Task.Run only keeps an operation from starting once
                // cancelled; a running operation has to check the token itself.
                // ConfigureAwait(true) resumes on the UI thread, where DialogResult and Close may
                // be touched.
                await Task.Run((() =>
                {
                    try
                    {
                        Thread.CurrentThread.Name = "Operation Thread";
                        operation();
                    }
                    catch (OperationCanceledException) { throw; }
                    catch (Exception ex)
                    {
                        //handle other exceptions and can throw OperationCanceledException
                        User.Tell($"An error occurred {ex.Message}", Errors.MessageTypes.Error);
                        // Any other failure is shown to the user and turned into a cancellation,
                        // so the single catch below ends the run with a false result.
                        throw new OperationCanceledException("Cancelled because of exception in background process.");
                    }
                }),CancellationTokenSource.Token).ConfigureAwait(true);

                // Checked after each operation, so a Cancel click during one operation stops the
                // queue before the next one starts.
                CancellationTokenSource?.Token.ThrowIfCancellationRequested();
            }
            
            DialogResult = true;
        }
        catch (OperationCanceledException)
        {
            //handling of OperationCanceledException (assigning DialogResult)
            if (IsVisible)
                DialogResult = false;
        }
        finally
        {
            //calling Window.Close
            Close();
        }
        
    }

    /// <summary>
    /// Queue actions before calling ShowDialog, since the Loaded handler walks the list once, in
    /// the order the actions were added.
    /// </summary>
    public void QueueOperation(Action action)
    {
        try
        {
            _operationsList.Add(action);
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private void UpdatePercent(ProgressEventArgs args)
    {
        // Dispatcher.Invoke marshals to the window's thread and runs synchronously when already on
        // it.
        Dispatcher.Invoke(() =>
        {
            Percent = args.Percent;
            Information = args.Description;
        });
    }

    private void CancelButton_OnClick(object sender, RoutedEventArgs e)
    {
        CancellationTokenSource?.Cancel();
    }
    
    private void ModalProgressDialog_Closing(object sender, CancelEventArgs e)
    {
        // Any close, including the one caused by setting DialogResult, cancels the token, so
        // closing the window mid-run stops the loop at its next token check.
        CancellationTokenSource?.Cancel();
    }
}
