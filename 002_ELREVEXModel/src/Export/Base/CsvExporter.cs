using System.ComponentModel;
using Prism.Events;
using Unity;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Errors;

namespace ELREVEX.Model.Export.Base;

///   <summary>
///       Exports data to file
///   </summary>
public abstract class CsvExporter : ICsvExporter
{
    protected double _lastPercentProgress;
    protected int _readingsExportedCount;
    protected int _readingTotalCount;
    protected readonly IUnityContainer _container;
    protected readonly IEventAggregator _eventAggregator;

    protected CsvExporter( IUnityContainer container )
    {
        _container = container;
        _eventAggregator = container.Resolve<IEventAggregator>();
    }

    /// <summary>
    /// A custom cancel check, when set, takes precedence; otherwise the options' cancellation token
    /// decides.
    /// </summary>
    protected virtual bool IsCancelRequested
    {
        get
        {
            if ( CheckIfCancelRequested?.Invoke() == true )
                return true;
            return Options?.Canceller?.IsCancellationRequested == true;
        }
    }

    public virtual SurveyExportOptions Options { get; set; }

    /// <summary>
    ///     Function to test if export has been canceled.
    ///     Prefer to use this function as it does not specifically use the Cancelation token.
    ///     The application can test several objects at once and this is not needed if there is a helper function to do
    ///     it and easily change if more objects are added to the test.
    /// </summary>
    public Func<bool> CheckIfCancelRequested { get; set; }

    public abstract bool Export( SurveyExportOptions options );
    public event ProgressChangedEventHandler ProgressChanged;

    protected void UpdateProgress()
    {
        // The final reading always reports 100 percent. Skipping it would leave the last report
        // stuck near the final threshold step.
        if ( _readingsExportedCount == _readingTotalCount )
        {
            ReportProgress( 100 );
            return;
        }

        // progress is dependent on reading converted.
        var progress = Convert.ToDouble( _readingsExportedCount ) / Convert.ToDouble( _readingTotalCount ) * 100;

        // Progress is reported only after it advances by more than one percent, which keeps event
        // traffic near 100 reports per export.
        if ( progress - _lastPercentProgress > 1 )
        {
            _lastPercentProgress = progress;
            ReportProgress( progress );
        }
    }

    /// <summary>
    /// The same progress is sent three ways: to the options' progress sink, to the ProgressChanged
    /// handlers and to the Prism event aggregator.
    /// </summary>
    protected void ReportProgress( double percent )
    {
        var e = new ProgressEventArgs
                {
                    Percent = percent,
                    Description = $"{_readingsExportedCount}/{_readingTotalCount} Exported",
                    Cancelled = IsCancelRequested
                };

        Options.Progress?.Report( e );

        if ( ProgressChanged != null )
        {
            var args = new ProgressChangedEventArgs( Convert.ToInt32( percent ), null );
            ProgressChanged( this, args );
        }

        _eventAggregator.GetEvent<ExportProgressEvent>().Publish( e );
    }
}
