/*
 * Panel view whose only member links it to its presentation model.
 */
namespace ELREVEX.Views.GPS
{

    public interface IGPSPanelView
    {
        IGPSPanelPresentationModel Model { get; set; }
    }
}
