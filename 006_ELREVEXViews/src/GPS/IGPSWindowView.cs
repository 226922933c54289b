/*
 * GPS window view with a settable title and a data activity pulse.
 */
namespace ELREVEX.Views.GPS
{

    public interface IGPSWindowView
    {
        IGPSWindowPresentationModel Model { get; set; }
        string Title { get; set; }

        void DataPulse();
    }
}
