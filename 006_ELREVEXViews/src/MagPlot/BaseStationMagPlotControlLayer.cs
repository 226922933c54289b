/*
 * Builds the mouse overlay of the base-station magnetometer plot: a yellow selection highlight and
 * two context menus that forward user actions to the presentation model. The highlight's menu
 * offers delete, zoom, undelete and undelete-all, while the layer's own menu offers cursor-panel
 * and timeline-span toggles plus both undelete entries. The model lives in the DataContext, so
 * every handler acts on whatever model the view assigned. Hairline cursor text is built from the
 * model's full series list and its current average rather than from one series.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Canvas = System.Windows.Controls.Canvas;

using ELREVEX.Infrastructure;
using ELREVEX.Model.Analysis;
using ELREVEX.Views.Shared.Icons;

namespace ELREVEX.Views.MagPlot;

public interface IBaseStationMagPlotControlLayer : IMagPlotControlLayer
{
    IBaseStationMagPlotPresentationModel? Model { get; set; }
}

public partial class BaseStationMagPlotControlLayer : MagPlotControlLayer, IBaseStationMagPlotControlLayer
{
    public BaseStationMagPlotControlLayer()
    {
        ContextMenu = CreateContextMenu();
    }

    protected override void CreateSelectionHighlight()
    {
        // The fill is yellow at alpha 64 of 255 (about 25% opaque), so the plot stays readable
        // underneath, and it starts hidden until a selection is made.
        SelectionHighlight = new MagPlotSelectionControl
        {
            Background = new SolidColorBrush(Color.FromArgb(64, 255, 255, 0)),
            Visibility = Visibility.Hidden
        };
        // A frozen brush is immutable, so WPF can share it without tracking changes.
        SelectionHighlight.Background.Freeze();
        SelectionHighlight.SetValue(Canvas.TopProperty, 0.0);
        // ActualHeight is the layer's laid-out height at this moment, which is 0 if layout has not
        // run yet.
        SelectionHighlight.Height = ActualHeight;

        // A transparent fill keeps the centre line element in place but invisible.
        SelectionHighlight.CenterLine.Fill = Brushes.Transparent;


        // This menu belongs to the highlight, so right-clicking inside a selection shows these
        // commands instead of the layer menu built in the constructor.
        SelectionHighlight.ContextMenu = new ContextMenu();

        // DELETE ITEM
        var item = new MenuItem { Header = "_Delete" };  // Note: added a mnemonic to Delete
        item.Click += menuDelete_Click;
        SelectionHighlight.ContextMenu.Items.Add(item);

        SelectionHighlight.ContextMenu.Items.Add(new Separator());

        // ZOOM ITEM
        item = new MenuItem { Header = "_Zoom" };  // Note: added a mnemonic to Zoom
        item.Click += menuZoom_Click;
        SelectionHighlight.ContextMenu.Items.Add(item);

        SelectionHighlight.ContextMenu.Items.Add(new Separator());

        // UNDELETE ITEM
        var undeleteItem = new MenuItem
        {
            Header = "_Undelete",
        };
        undeleteItem.Click += menuUndelete_Click;
        SelectionHighlight.ContextMenu.Items.Add(undeleteItem);

        // UNDELETE ALL ITEM
        undeleteItem = new MenuItem { Header = "Undelete _All" };
        undeleteItem.Click += menuUndeleteAll_Click;
        SelectionHighlight.ContextMenu.Items.Add(undeleteItem);

        SelectionHighlight.ContextMenu.Items.Add(new Separator());


        // Placing the highlight in ControlHolder draws it on top of the layer.
        ControlHolder.Children.Add(SelectionHighlight);
    }

    public IBaseStationMagPlotPresentationModel Model
    {
        // Casting the DataContext throws if it holds another type, and yields null when no model
        // is set.
        get => (IBaseStationMagPlotPresentationModel)DataContext;
        set => DataContext = value;
    }
    /// <summary>
    /// The steps run in this order so the redraw uses the new zoomed range and no longer shows the
    /// highlight.
    /// </summary>
    protected void menuZoom_Click(object sender, RoutedEventArgs e)
    {
        Model.ZoomToSelected();
        HideSelectionHighlight();
        Model.Draw();
    }

    /// <summary>
    /// Entries appear in the order they are added, and both undelete entries reuse the same
    /// handlers as the selection menu.
    /// </summary>
    private ContextMenu CreateContextMenu()
    {
        var contextMenu = new ContextMenu();
        var item = new MenuItem { Header = "Toggle Cursor Panel", Icon = new PlayBackHeadIcon() };
        item.Click += TogglePlaybackHeadMenuItem_Click;

        var item2 = new MenuItem { Header = "Toggle Timeline Span", Icon = new DimensionIcon() };
        item2.Click += ToggleTimelineSpan_Click;

        var undeleteItem = new MenuItem { Header = "Undelete " };
        undeleteItem.Click += menuUndelete_Click;

        var undeleteAllItem = new MenuItem { Header = "Undelete All" };
        undeleteAllItem.Click += menuUndeleteAll_Click;

        contextMenu.Items.Add(item);
        contextMenu.Items.Add(item2);
        contextMenu.Items.Add(undeleteItem);
        contextMenu.Items.Add(undeleteAllItem);


        return contextMenu;
    }


    protected override void ShowSeriesDataInHairlineCursor(Chunk foundChunk, AnalysisSeries mainSeries)
    {
        // The mainSeries argument is ignored, so the cursor shows every series alongside the
        // model's average.
        HairlineCursor.ShowBaseStationSeriesData(foundChunk, Model.SeriesList, Model.Average);
    }
}
