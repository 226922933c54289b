/*
 * Canvas layer that turns the model's guide lines into pooled GuideLineControl elements, placed
 * through the model's map projection. DrawAll clears the layer, handing controls and grids back to
 * the GuideLineFactory, then draws each line onto the layer itself or onto the lines host of its
 * grid's GuideGridControl, while grids being edited survive the redraw. Mouse handlers hit-test
 * through the Tag carried by each part of a line control: a left click selects a line, and a right
 * click builds a line or grid context menu depending on the active tool. Labels rotate either
 * through LabelTransformBinding or by a fixed angle taken from the line direction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Views.Shared;
using Point = System.Windows.Point;

namespace ELREVEX.Views.GPS.GeoPlot
{
    public class GuideLineLayer : Canvas, IGuideLineLayer
    {
        /// <summary>
        /// Binding applied to the label RenderTransform when LabelsRotate is on; it defaults to an
        /// empty Binding, and changes go to the virtual OnLabelTransformBindingChanged hook.
        /// </summary>
        public static readonly DependencyProperty LabelTransformBindingProperty =
			DependencyProperty.Register("LabelTransformBinding", typeof(Binding), typeof(GuideLineLayer), 
				new FrameworkPropertyMetadata(new Binding(), FrameworkPropertyMetadataOptions.None, OnLabelTransformBindingChanged));

        /// <summary>
        /// LabelsRotate is false unless a derived class sets it; it chooses between the bound
        /// transform and a fixed rotation per line.
        /// </summary>
        protected bool LabelsRotate;
        protected double GuideLineEndWidth = 10;
        protected bool IsDrawAllLabelsEnabled;

        private readonly GuideLineFactory _factory;
		private readonly Dictionary<int, GuideGridControl> _gridControls = new();

        public GuideLineLayer()
        {
			PreviewMouseRightButtonUp += GuideLineLayer_PreviewMouseRightButtonUp;
            PreviewMouseLeftButtonDown += GuideLineLayer_PreviewMouseLeftButtonDown;

            // GuideLineEndWidth, 10 here, is passed as the style's label minimum width; the
            // factory's hover and edit events route back into this layer.
            this._factory = new GuideLineFactory(GuideLineStyle.FromResources(this, GuideLineEndWidth));
            this._factory.LineHoverChanged += OnLineHoverChanged;
            this._factory.GridEditRequested += OnGridEditRequested;
            IsDrawAllLabelsEnabled = AppSettings.IsDrawAllGuideLabelsEnabled;
        }

        private void GuideLineLayer_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			// While a grid is being edited, right clicks are consumed and no menu is offered.
			if (Model.View.Tool is GuideGridTool gridTool &&
			    gridTool.IsEditingGrid)
			{
				ContextMenu = null;
				e.Handled = true;
				return;
			}
			// The menu is cleared first so one built on an earlier click never stays attached when
			// this click hits nothing.
			ContextMenu = null;
			if (Model.View.Tool is GuideGridTool || Model.View.Tool is GuideLineTool)
			{
				GuideLineVO guideLine = HitTestGuideLine(e.GetPosition(this));
				if (guideLine != null)
				{
					ShowContextMenu(guideLine);
				}
			}
			else
			{
				// With any other tool the event is left unhandled for other handlers.
				e.Handled = false;
			}
		}

        /// <summary>
        /// Walks up the visual tree from source, source included, and reports whether any element
        /// on the way is a GuideGridControl in editing mode.
        /// </summary>
        private static bool IsOverEditingGrid(DependencyObject source)
        {
            for (var current = source; current != null; current = VisualTreeHelper.GetParent(current))
            {
                if (current is GuideGridControl { IsEditing: true })
                { return true; }
            }
            return false;
        }

        private void GuideLineLayer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Double and later clicks are ignored; a single click on any tagged part of a line
			// selects it.
			if (e.ClickCount != 1) { return; }
			GuideLineVO guideLine = HitTestGuideLine(e.GetPosition(this));
			if (guideLine == null) { return; }
			ViewCommands.SelectGuideLineCommand.Execute(guideLine);
		}

        private void ShowContextMenu(GuideLineVO guideLine)
        {
            // The grid menu is offered only when the line belongs to a real grid and the grid tool
            // is active; free lines, or any other tool, get the line menu.
            var gridVo = Model.GuideLine.GetGuideGridVO(guideLine.GridId);
            if (gridVo != GuideGridVO.NullGrid && Model.View.Tool is GuideGridTool)
			{
				ShowGridContextMenu(guideLine, gridVo);
				return;
			}
			ShowLineContextMenu(guideLine);
        }

        private void ShowLineContextMenu(GuideLineVO guideLine)
		{
			var header = "Guide Line: " + guideLine.LineName;
			var selectGuideLineMenu = new MenuItem { Header = "_Select", CommandParameter = guideLine, Command = ViewCommands.SelectGuideLineCommand };
			var editGuideLineMenu = new MenuItem { Header = "_Edit", CommandParameter = guideLine, Command = ViewCommands.ShowGuideLineDialogCommand };
			var deleteGuideLineMenu = new MenuItem { Header = "_Delete", CommandParameter = guideLine, Command = SurveyCommands.DeleteGuideLineCommand };
			ContextMenu = new()
			{
				Items =
				{
					new MenuItem { Header = header, FontWeight = FontWeights.Bold, FontStyle = FontStyles.Italic },
					new Separator(),
					selectGuideLineMenu,
					editGuideLineMenu,
					deleteGuideLineMenu
				}
			};
		}

        private void ShowGridContextMenu(GuideLineVO guideLine, GuideGridVO gridVo)
		{
			var header = "Guide Grid: ";
			header += gridVo.Name;
            var selectGridMenu = new MenuItem
            {
                Header = "_Select line", 
				CommandParameter = guideLine,
				Command = ViewCommands.SelectGuideGridCommand
			};
			var editGridMenu = new MenuItem { Header = "_Edit" };
            // Edit goes through the same OnGridEditRequested path the factory raises, provided the
            // factory still holds a control for the grid.
            editGridMenu.Click += (s, e) =>
            {
                if (this._factory.TryGetGrid(gridVo.Id, out GuideGridControl ggc))
                {
                    OnGridEditRequested(ggc);
                }
            };
			var deleteGridMenu = new MenuItem { Header = "_Delete Grid", CommandParameter = guideLine, Command = SurveyCommands.DeleteGuideGridCommand };
			ContextMenu = new()
			{
				Items =
				{
					new MenuItem { Header = header, FontWeight = FontWeights.Bold, FontStyle = FontStyles.Italic },
					new Separator(),
					selectGridMenu,
					editGridMenu,
					deleteGridMenu
				}
			};
		}

        public IGeoPlotPresentationModel Model
        {
            // The model is the DataContext, so a DataContext of any other type makes this cast
            // throw.
            get => (IGeoPlotPresentationModel)DataContext;
            set => DataContext = value;
        }

        public void DrawAll( bool isFastDraw = false )
		{
			// The label setting is read again on every full redraw, so a changed setting shows on
			// the next DrawAll.
			IsDrawAllLabelsEnabled = AppSettings.IsDrawAllGuideLabelsEnabled;
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			Clear();
			// A null ShowGuideLines counts as false and leaves the layer cleared.
			if (!Model.ShowGuideLines.GetValueOrDefault()) { return; }
			foreach (var guideLine in Model.GuideLines)
			{
				Draw(guideLine, isFastDraw);
			}
			stopwatch.Stop();
		}

        public void Clear()
        {
            this._factory.ReturnAll();
            this._factory.ReleaseGrids();

            // Keep only editing controls so a grid that is mid‑edit survives a DrawAll.
            Children.Clear();
            foreach (var grid in this._factory.Grids)
            {
                if (grid.IsEditing) { Children.Add(grid); }
            }
        }

		public GuideLineVO HitTestGuideLine(Point hitPoint)
		{
			GuideLineVO result = null;
			// Whichever element is hit (the line body, a label border or its text block) carries
			// the GuideLineVO in Tag from GuideLineControl.Initialize; any other hit yields null.
			if (InputHitTest(hitPoint) is FrameworkElement coreHit)
			{
				result = coreHit.Tag as GuideLineVO;
			}
			return result;
		}

        public void Draw(GuideLineVO guideLine, bool isFastDraw = false)
        {
			// Lines are skipped when hidden, when their grid is hidden, or when their grid is
			// being edited; GridId -1 marks a line on no grid.
			if (!guideLine.IsVisible) { return; }
            if (guideLine.GridId != -1)
			{
				if (!Model.GuideLine.GetGuideGridVO(guideLine.GridId).IsVisible) { return; }
				GuideGridControl ge = GetGridControl(guideLine.GridId);
                if (ge.IsEditing)
				{
					return;
				}
			}
			Panel panel = GetLineHost(guideLine);
			Point start = Model.Projection.ToPoint(new GeoPoint(guideLine.StartLatitude, guideLine.StartLongitude));
			Point end = Model.Projection.ToPoint(new GeoPoint(guideLine.EndLatitude, guideLine.EndLongitude));
			// Selection is by reference, so an equal but distinct VO does not count as selected.
			var isSelected = ReferenceEquals(guideLine, this.Model.ViewSelectionModel.SelectedGuideLine);
			// Labels need a full draw plus either selection or the draw-all setting; a fast draw
			// never shows them.
			bool showLabels = !isFastDraw && (isSelected || this.IsDrawAllLabelsEnabled);
			GuideLineControl element = _factory.GetGuideLine(guideLine, " " + guideLine.LineName + " ", GetLabelToolTip(guideLine));
			panel.Children.Add(element);
			element.IsSelected = isSelected;
			// Selected lines stack at 100 above others at 10; hovering can lift a line higher
			// still.
			Panel.SetZIndex(element, isSelected ? 100 : 10);
			element.Place(start, end, LabelsRotate, showLabels);
			if (showLabels)
			{
				// Rotation is only set up when labels are shown.
				SetRotationTransformation(element.LineDirection, element.StartLabel, element.EndLabel);
			}
		}

        private static void PlaceLabel(Border label, Point topLeft)
        {
            Canvas.SetLeft(label, topLeft.X);
            Canvas.SetTop(label, topLeft.Y);
        }

        private string GetLabelToolTip(GuideLineVO guideLine)
        {
            if (guideLine.GridId != -1)
            {
                // For example, line A on grid G1 gives "A on grid G1"; if the grid lookup returned
                // null, the name part would be empty.
                return guideLine.LineName + " on grid " + this.Model.GuideLine.GetGuideGridVO(guideLine.GridId)?.Name;
            }
			return guideLine.LineName;
		}

        private void SetRotationTransformation(
            double lineDirection, FrameworkElement startLabel, FrameworkElement endLabel)
        {
            if (LabelsRotate)
            {
                // In rotating mode the origin is bottom-left for odd quadrants, matching the
                // LabelLift applied in Place, and top-left otherwise; the angle itself comes from
                // the shared binding.
                if (lineDirection.Quadrant() % 2 == 1)
                {
                    startLabel.RenderTransformOrigin = new Point(0, 1);
                    endLabel.RenderTransformOrigin = new Point(0, 1);
                }
                else
                {
                    startLabel.RenderTransformOrigin = new Point(0, 0);
                    endLabel.RenderTransformOrigin = new Point(0, 0);
                }
                startLabel.SetBinding(RenderTransformProperty, LabelTransformBinding);
                endLabel.SetBinding(RenderTransformProperty, LabelTransformBinding);
            }
            else
            {
                var angle = lineDirection;
                // Otherwise the label turns by the line's own angle, converted to degrees for
                // RotateTransform; for quadrants 2 and 3 a half turn is taken off, so the label
                // lies along the same line but points the opposite way.
                if (lineDirection.Quadrant() == 2 || lineDirection.Quadrant() == 3) { angle = lineDirection - Math.PI; }

                startLabel.RenderTransformOrigin = new Point(0, 0);
                endLabel.RenderTransformOrigin = new Point(0, 0);
                startLabel.RenderTransform = new RotateTransform(angle.RadToDeg());
                endLabel.RenderTransform = new RotateTransform(angle.RadToDeg());
            }
        }

        public Binding LabelTransformBinding
        {
            get => (Binding)GetValue(LabelTransformBindingProperty);
            set => SetValue(LabelTransformBindingProperty, value);
        }

        /// <summary>
        /// Static change callback that forwards the old and current binding to the instance hook.
        /// </summary>
        private static void OnLabelTransformBindingChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var control = (GuideLineLayer)d;
            var oldLabelTransformBinding = (Binding)e.OldValue;
            var newLabelTransformBinding = control.LabelTransformBinding;
            control.OnLabelTransformBindingChanged(oldLabelTransformBinding, newLabelTransformBinding);
        }

        /// <summary>
        /// Empty here; derived layers can override it to react to a new label binding.
        /// </summary>
        protected virtual void OnLabelTransformBindingChanged( Binding oldLabelTransformBinding, 
            Binding newLabelTransformBinding )
        {
        }

        private GuideGridControl GetGridControl(int gridId)
        {
            var ggc = this._factory.GetGrid(gridId);
            // A grid control is added only when it has no parent yet, since Clear keeps editing
            // grids as children and WPF refuses to add an element that already has a parent.
            if (ggc.Parent == null) { Children.Add(ggc); }
			return ggc;
        }

		private void OnGridEditRequested(GuideGridControl control)
		{
			var gridVo = Model.GuideLine.GetGuideGridVO(control.GridId);
			// Editing starts only for a grid the model knows and only while the grid tool is
			// active; otherwise the request is dropped.
			if (!ReferenceEquals(gridVo, GuideGridVO.NullGrid)) { (Model.View.Tool as GuideGridTool)?.BeginEdit(control, gridVo); }
        }

        private Panel GetLineHost(GuideLineVO guideLine)
        {
            // Grid lines go inside their grid's LinesHost, and fetching it also adds the grid
            // control to the layer if needed; free lines go on the layer.
            return guideLine.GridId != -1
				? GetGridControl(guideLine.GridId).LinesHost
				: (Panel)this;
        }

        private void OnLineHoverChanged(GuideLineControl control, bool entered)
		{
			// Only entering matters here; on leaving, the control clears its own highlight.
			if (!entered || control.Parent is not Panel host) { return; }
			int topZ = 0;
			foreach (UIElement child in host.Children)
			{
				// Takes the highest ZIndex among siblings, the hovered control's own included, and
				// clears every other line's highlight; with siblings at 10 and 100, the hovered
				// line becomes 101 and draws on top.
				topZ = Math.Max(topZ, Panel.GetZIndex(child));
				if (child is GuideLineControl other && !ReferenceEquals(other, control))
				{
					other.SetHighlighted(false);
				}
			}
			Panel.SetZIndex(control, topZ + 1);
        }

        bool IGuideLineLayer.IsHitTestVisible
        {
            // Explicit interface member that forwards to UIElement.IsHitTestVisible.
            get => IsHitTestVisible;
            set => IsHitTestVisible = value;
        }
    }
}
