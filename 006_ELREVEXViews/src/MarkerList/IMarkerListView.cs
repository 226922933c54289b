/*
 * View exposing a settable MarkerListViewModel and InitializeComponent.
 */
namespace ELREVEX.Views.MarkerList;

public interface IMarkerListView
{
	MarkerListViewModel ViewModel { get; set; }
	void InitializeComponent ();
}
