using System;
using System.Windows;
using System.Windows.Threading;

namespace ELREVEX.Views.TimeView;

/// <summary>
/// Sync details window. The model's offsets are read from the sync master on each get and raise no change,
/// so the window reads them again every second while it is shown.
/// </summary>
public partial class TimeViewWindow : Window, ITimeViewWindow
{
	private readonly DispatcherTimer refreshTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

	public TimeViewWindow()
	{
		InitializeComponent();
		refreshTimer.Tick += (s, e) => Refresh();
		IsVisibleChanged += (s, e) => refreshTimer.IsEnabled = IsVisible;
	}

	public ITimeViewPresentationModel Model
	{
		get => DataContext as ITimeViewPresentationModel;
		set => DataContext = value;
	}

	private void Refresh()
	{
		var model = Model;
		DataContext = null;
		DataContext = model;
	}
}
