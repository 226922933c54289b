/*
 * View contract for the series selector; SetSelectorVisibility is its only call.
 */
namespace ELREVEX.Views.SeriesSelector;

public interface ISeriesSelectorView
{
    ISeriesSelectorPresentationModel Model { get; set; }
    void SetSelectorVisibility();
}
