/*
 * Exposes sync-timing figures for a time view window. The constructor stores the injected
 * services, reads two integer settings, attaches itself as the view's model and subscribes to time
 * response events. The time-difference and offset properties read the sync master on every get and
 * cache nothing, so each read reflects its current estimates.
 */
namespace ELREVEX.Views.TimeView
{
	using System;
	using System.Windows;
	using CommunityToolkit.Mvvm.ComponentModel;
	using Prism.Events;
	using ELREVEX.Model;
	using ELREVEX.Infrastructure;
	using ELREVEX.Infrastructure.Events;

	public class TimeViewPresentationModel : DependencyObject, ITimeViewPresentationModel
	{
		public TimeViewPresentationModel(IEventAggregator eventAggregator, IMultiPortSyncMonitor multiPortSyncMonitor,
			IMag mag, IGPS gps, ITimeViewWindow view, ISyncMaster syncmaster, ITransceiver transceiver)
		{
			this.EventAggregator = eventAggregator;
			this.MultiPortSyncMonitor = multiPortSyncMonitor;
			this.GPS = gps;
			this.Mag = mag;
			this.SyncMaster = syncmaster;
			this.Transceiver = transceiver;
			this.View = view;
			// int.Parse throws if the returned setting text is not an integer; "600" and "60" are
			// the defaults passed to the lookup.
			EchoTimeout = int.Parse (Infrastructure.Utils.SafeGetAppSetting ("EchoTimeout", "600"));
			this.SendInterval = int.Parse (Infrastructure.Utils.SafeGetAppSetting ("SendInterval", "60"));
			// Runs after all properties are assigned, so the view already sees a fully populated
			// model.
			view.Model = this;
			eventAggregator.GetEvent<TimeResponseEvent> ().Subscribe (OnTimeResponseReceived);
		}

		private void OnTimeResponseReceived (TimeResponseEventArgs evArgs)
		{
		}

		public TimeSpan MagGpsDiff 
		{
			get
			{
				// The difference is GPS minus mag, so it is positive when the GPS estimate is
				// ahead: GPS 12:00:05 and mag 12:00:02 give +3 seconds.
				var magTime = this.SyncMaster.MagTimeEstimate;
				return this.SyncMaster.GPSTimeEstimate.Subtract (magTime);
			}
		}

		public ITimeViewWindow View
		{
			get;
			set;
		}

		public IEventAggregator EventAggregator 
		{
			get;
		}

		public IMultiPortSyncMonitor MultiPortSyncMonitor 
		{
			get;
		}

		public IGPS GPS 
		{
			get;
			set;
		}

		public IMag Mag 
		{
			get;
			set;
		}

		public ISyncMaster SyncMaster 
		{
			get;
			set;
		}

		public ITransceiver Transceiver 
		{
			get;
			set;
		}

		public Int32 EchoTimeout 
		{
			get;
			set;
		}

		public Int32 SendInterval 
		{
			get;
			set;
		}

		public Boolean ShowDebugView 
		{
			get;
			set;
		}

		public TimeSpan MagSurveyDifference
		{
			get
			{
				// Survey time minus mag estimate; this is negative when the mag estimate is later
				// than the survey time.
				var magTime = this.SyncMaster.MagTimeEstimate;
				return this.SyncMaster.SurveyTime.Subtract(magTime);
			}
		}

		public SyncDevices SyncDevice
		{
			get { return this.SyncMaster.SyncDevice; }
		}

		public TimeSpan MagOffset
		{
			get { return this.SyncMaster.MagTimeOffset; }
		}

		public TimeSpan GPSOffset
		{
			get { return this.SyncMaster.GPSTimeOffset; }
		}

		public DateTime LastSync
		{
			get { return this.SyncMaster.TimeSynchronized; }
		}
	} 
}
