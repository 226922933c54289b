/*
 * Contract the overview model drives: a back reference, three WPF Panel drawing layers, updates to
 * the selection and now indicators, and entry to and exit from now mode.
 */
using System.Windows.Controls;

namespace ELREVEX.Views.Overview;

public interface IOverviewView
{
    IOverviewPresentationModel Model { get; set; }

    Panel TimeScaleLayer { get; }
    Panel GapMarkerLayer { get; }
    Panel MarkerLayer { get; }

    void UpdateSelectionIndicator(double startPosition, double endPosition);
    void UpdateNowIndicator(double relStartPosition, double relEndPosition);
    void EnterNowMode();
    void ExitNowMode();
}
