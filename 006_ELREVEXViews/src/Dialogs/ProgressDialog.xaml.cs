/*
 * Progress window that runs queued actions one after another on thread-pool threads once its
 * content has rendered. It closes on progress reports rather than when the queue ends.
 * UpdatePercent takes reports from the Progress object and, after SetEventAggregator, from the
 * Prism ExportProgressEvent on the UI thread. A report of exactly 100 closes the window with
 * DialogResult true, and a cancelled report closes it with false. Cancellation is cooperative: the
 * token is checked only between actions.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using Prism.Events;
using Errors = ELREVEX.Infrastructure.Events.Errors;

namespace ELREVEX.Views.Dialogs;

public partial class ProgressDialog : Window
{
    /// <summary>
    /// Null until SetEventAggregator is called; the subscribe and unsubscribe helpers skip the
    /// event while it is null.
    /// </summary>
    private IEventAggregator _eventAggregator;
    
    #region DependencyProperties

    public static readonly DependencyProperty DialogTitleProperty =
        DependencyProperty.Register("DialogTitle", typeof(string), typeof(ProgressDialog),
          new FrameworkPropertyMetadata("Progress", new PropertyChangedCallback(OnDialogTitleChanged)));
    public string DialogTitle
    {
        get => (string)GetValue(DialogTitleProperty);
        set => SetValue(DialogTitleProperty, value);
    }
    static void OnDialogTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ProgressDialog)d).OnDialogTitleChanged(e);
    }
    protected virtual void OnDialogTitleChanged(DependencyPropertyChangedEventArgs e)
    {
        Title = (string)e.NewValue;
    }

    public static readonly DependencyProperty CaptionProperty =
        DependencyProperty.Register("Caption", typeof(string), typeof(ProgressDialog),
          new FrameworkPropertyMetadata(" "));
    public string Caption
    {
        get => (string)GetValue(CaptionProperty);
        set => SetValue(CaptionProperty, value);
    }
        
    public static readonly DependencyProperty PercentProperty =
        DependencyProperty.Register("Percent", typeof(double), typeof(ProgressDialog),
          new FrameworkPropertyMetadata((double)0,new PropertyChangedCallback(OnPercentChanged)));
    public double Percent
    {
        get => (double)GetValue(PercentProperty);
        set => SetValue(PercentProperty, value);
    }
    static void OnPercentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ProgressDialog)d).OnPercentChanged(e);
    }
    protected virtual void OnPercentChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    public static readonly DependencyProperty InformationProperty =
        DependencyProperty.Register("Information", typeof(string), typeof(ProgressDialog),
          new FrameworkPropertyMetadata(""));
    public string Information
    {
        get => (string)GetValue(InformationProperty);
        set => SetValue(InformationProperty, value);
    }

    /// <summary>
    /// Optional command executed by the Cancel button after the token is cancelled and before the
    /// window closes.
    /// </summary>
    public ICommand CancelCommand { get; set; }

    #endregion DependencyProperties


   private readonly List<Action> _operationsList = new ();

    public IProgress<ProgressEventArgs> Progress { get; }
    public CancellationTokenSource CancellationTokenSource { get; }

    public ProgressDialog()
    {
        InitializeComponent();
        DataContext = this;
        Progress = new Progress<ProgressEventArgs>(UpdatePercent);
        CancellationTokenSource = new CancellationTokenSource();
        ContentRendered += ProgressDialog_ContentRendered;
    }

    private async void ProgressDialog_ContentRendered(object sender, EventArgs e)
    {
        try
        {
            foreach (var operation in _operationsList)
            {
                // A cancel requested during one action is noticed here, before the next one
                // starts; the running action is not interrupted.
                if (CancellationTokenSource.IsCancellationRequested)
                    throw new TaskCanceledException("Cancelled");

                // The display is reset for each action, so one action's final figures do not
                // linger while the next begins.
                Percent = 0;
                Caption = "";
                Information = "";

                // No token is passed, so Task.Run starts every action; ConfigureAwait(true) brings
                // the loop back to the UI thread for the next reset.
                await Task.Run(() =>
                {
                    Thread.CurrentThread.Name = "Progress Operation Thread";
                    operation();
                }).ConfigureAwait(true);
            }
        }
        catch (Exception ex)
        {
            // A cancelled or failed operation ends the run with a negative result instead of
            // escaping the handler; only a failure is reported.
            if (ex is not OperationCanceledException)
                User.Tell($"An error occurred {ex.Message}", Errors.MessageTypes.Error);
            // Runs on the UI thread, and DialogResult is set only while the window is still shown.
            Dispatcher.Invoke(() =>
            {
                if (IsVisible)
                    DialogResult = false;
            });
        }
    }

    /// <summary>
    /// Subscribes right away, so call this before progress is published or earlier reports are
    /// missed.
    /// </summary>
    public void SetEventAggregator(IEventAggregator eventAggregator)
    {
        _eventAggregator = eventAggregator;
        SubscribeToEvents();
    }

    protected void SubscribeToEvents()
    {
        _eventAggregator?.GetEvent<ExportProgressEvent>().Subscribe(UpdatePercent, ThreadOption.UIThread);
    }

    protected void UnsubscribeFromEvents()
    {
        _eventAggregator?.GetEvent<ExportProgressEvent>().Unsubscribe(UpdatePercent);
    }

    public void QueueOperation(Action action)
    {
        _operationsList.Add(action);
    }

    private void UpdatePercent(ProgressEventArgs args)
    {
        // Once a result has been set the window is closing, so later reports are ignored.
        if (DialogResult != null)
            return;

        Percent = args.Percent;
        Information = args.Description;

        if (args.Cancelled)
        {
            UnsubscribeFromEvents();
            DialogResult = false;
            Close();
        }

        // The comparison is exact: a last report of 99.9 leaves the window open, while 100
        // unsubscribes and closes it with true.
        if (args.Percent == 100)
        {
            UnsubscribeFromEvents();
            DialogResult = true;
            Close();
        }
    }

    private void CancelButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Cancelling only flags the token, which the loop sees before the next action; Close then
        // ends the modal window without a DialogResult, so ShowDialog returns false.
        CancellationTokenSource.Cancel();
        CancelCommand?.Execute(null);
        Close();
    }

    private void ProgressDialog_OnClosing(object sender, CancelEventArgs e)
    {
        // Unsubscribing on close stops the aggregator from calling back into a closed window.
        UnsubscribeFromEvents();
    }
}
