/*
 * Window contract for the time view, holding only its model.
 */
namespace ELREVEX.Views.TimeView;

public interface ITimeViewWindow
{
    ITimeViewPresentationModel Model { get; set; }
}
