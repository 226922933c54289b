/*
 * View contract for the sensor selector, letting the model ask whether a mag type is selected.
 */
namespace ELREVEX.Views.SensorSelector;

public interface ISensorSelectorView
{
    ISensorSelectorPresentationModel Model { get; set; }
    bool IsMagTypeSelected();
}
