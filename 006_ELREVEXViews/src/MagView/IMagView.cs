/*
 * View holding its presenter and a Unity container, with data pulse and threshold calls.
 */
using Unity;

namespace ELREVEX.Views.MagView;

public interface IMagView
{
	IMagPresenter Model { get; set; }
	bool ShowTestSamplingButton { get; set; }
	IUnityContainer Container { get; set; }
	void DataPulse ();
	void SetDistanceIndicatorThresholds ();
}
