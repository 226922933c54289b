using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.Shared
{
	/// <summary>
	/// Interaction logic for TrackControl.xaml
	/// </summary>
    public partial class TrackControl : UserControl
    {
		public TrackControl()
		{
			InitializeComponent();
		}

		// Bound dependency properties for this control

		/// <summary>
		/// Track index displayed by the control
		/// </summary>
		public double Track
		{
			// Holds the value for binding; nothing in this class reacts to a change.
			get { return (double)GetValue( TrackProperty ); }
			set { SetValue( TrackProperty, value ); }
		}

		/// <summary>
		/// The backing store for the Track dependency property
		/// </summary>
		public static readonly DependencyProperty TrackProperty =
				DependencyProperty.Register( "Track", typeof(double), typeof(TrackControl),
				new FrameworkPropertyMetadata( 0.0,
						new PropertyChangedCallback( OnTrackChanged ) ) );

		/// <summary>
		/// Handles a change to the Track dependency property
		/// of a(n) TrackControl.
		/// </summary>
		/// <param name="d">
		/// TrackControl that changed its Track.
		/// </param>
		/// <param name="e">
		/// DependencyPropertyChangedEventArgs.
		/// </param>
		private static void OnTrackChanged( DependencyObject d,
				DependencyPropertyChangedEventArgs e )
		{
			TrackControl theTrackControl = (TrackControl)d;
			double oldTrack = (double)e.OldValue;
			double newTrack = theTrackControl.Track;
			// Passes the old value from the event args and the current one from the property to
			// the virtual hook.
			theTrackControl.OnTrackChanged( oldTrack, newTrack );
		}

		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the Track
		/// property.
		/// </summary>
		/// <param name="oldTrack">
		/// The old value of the Track property.
		/// </param>
		/// <param name="newTrack">
		/// The new value of the Track property.
		/// </param>
		protected virtual void OnTrackChanged( double oldTrack, double newTrack )
		{
		}
	}
}
