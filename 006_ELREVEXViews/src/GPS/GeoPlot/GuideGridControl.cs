/*
 * Draws one guide grid as a canvas with two layers: a lines host for the rendered grid and a
 * reticule for editing. A double-click on a line element whose Tag is a GuideLineVO raises
 * EditRequested, but only while the grid is not being edited. BeginEdit hides the lines, shows the
 * reticule and lifts the grid above its siblings. EndEdit reverses this.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.GPS.GeoPlot;

public class GuideGridControl : Canvas
{
    /// <summary>
    /// Z index given to the whole grid while it is being edited, so it sits above other grids on
    /// the parent canvas.
    /// </summary>
    private const int EditZIndex = 10000;

    public int GridId { get; }
    public bool IsEditing { get; private set; }

    public event Action<GuideGridControl>? EditRequested;

    /// <summary>
    /// Hosts the rendered grid lines.
    /// </summary>
    public Canvas LinesHost { get; } = new();
    public GuideGridReticule Reticule { get; } = new();

    public GuideGridControl(int gridId)
    {
        GridId = gridId;
        Reticule.Visibility = Visibility.Collapsed;
        // Keeps the reticule above LinesHost, which stays at the default z index of 0.
        SetZIndex(Reticule, 100);
        Children.Add(LinesHost);
        Children.Add(Reticule);

        PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
    }

    /// <summary>
    /// Enter edit view style. Sets the highest z index.
    /// </summary>
    public void BeginEdit()
    {
        IsEditing = true;
        LinesHost.Visibility = Visibility.Collapsed;
        Reticule.Visibility = Visibility.Visible;
        SetZIndex(this, EditZIndex);
    }

    /// <summary>
    /// Exit edit view style. Resets z index.
    /// </summary>
    public void EndEdit()
    {
        IsEditing = false;
        Reticule.Visibility = Visibility.Collapsed;
        LinesHost.Visibility = Visibility.Visible;
        // Clearing the value, instead of setting 0, returns the grid to its default or styled z
        // index.
        ClearValue(ZIndexProperty);
    }
    void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Double-clicks during editing are ignored, so EditRequested cannot fire again for a grid
        // that is already in edit mode.
        if (e.ClickCount != 2 || IsEditing) return;
        if (e.OriginalSource is FrameworkElement fe && fe.Tag is GuideLineVO)
        {
            e.Handled = true;
            EditRequested?.Invoke(this);
        }
    }
}
