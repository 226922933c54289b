/*
 * Draws one guide line on a map canvas as a Line plus two text labels, one at each end, and
 * restyles them as selection and hover change. Initialize binds a GuideLineVO and the label text,
 * Place sets the line's ends and moves the labels, and Reset clears everything so the same control
 * can be filled again. The selected flag, the highlight flag and the GuideLineStyle all feed a
 * single UpdateStyle pass, which runs again after any change to them. Hovering a label highlights
 * the control and raises HoverChanged so a host can react.
 */
using System;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Point = System.Windows.Point;
using TextBlock = System.Windows.Controls.TextBlock;

namespace ELREVEX.Views.GPS.GeoPlot
{
    public class GuideLineControl : Canvas
    {
        /// <summary>
        /// Pixels the labels are raised by in Place when rotating labels are on and the line's
        /// direction falls in an odd quadrant; it pairs with the bottom-left render origin the
        /// layer gives those labels.
        /// </summary>
        private const double LabelLift = 12.0;
        private bool _isSelected;
        private bool _isHighlighted;
        private GuideLineStyle _appearance = new();

        public Line Body { get; } = new();
        public GuideLineVO GuideLine { get; private set; }

        public Border StartLabel { get; }
        public Border EndLabel { get; }

        public GuideLineControl()
        {
            this.StartLabel = CreateLabel();
            this.EndLabel = CreateLabel();

            Children.Add(this.Body);
            Children.Add(this.StartLabel);
            Children.Add(this.EndLabel);
        }

        public GuideLineStyle Appearance
        {
            get => this._appearance;
            set
            {
                // A null style falls back to the defaults, so UpdateStyle and StyleLabel can read
                // brushes without null checks.
                this._appearance = value ?? new GuideLineStyle();
                UpdateStyle();
            }
        }

        public bool IsSelected
        {
            get => this._isSelected;
            set
            {
                if (this._isSelected == value) { return; }
				this._isSelected = value;
                this.UpdateStyle();
            }
        }

        public bool IsHighlighted => this._isHighlighted;

        /// <summary>
        /// Called on label hover here and by a host to clear other controls' highlight; in
        /// UpdateStyle highlight outranks selection.
        /// </summary>
        public void SetHighlighted(bool on)
        {
            if (this._isHighlighted == on) { return; }
            this._isHighlighted = on;
            this.UpdateStyle();
        }

        /// <summary>
        /// The guide line goes into the Tag of the line, each label border and each text block, so
        /// a hit test landing on any of them can recover it; both ends get the same text and
        /// tooltip.
        /// </summary>
        public void Initialize(GuideLineVO guideLine, string labelText, string labelToolTip)
        {
            this.GuideLine = guideLine;
            this.Body.Tag = guideLine;
            this.Body.ToolTip = guideLine.LineName;
            SetLabelContent(this.StartLabel, guideLine, labelText, labelToolTip);
            SetLabelContent(this.EndLabel, guideLine, labelText, labelToolTip);
            UpdateStyle();
        }

        /// <summary>
        /// Puts the control back in its freshly built state: no guide line, not selected or
        /// highlighted, a zero-length line, hidden empty labels with no position or transform, and
        /// no ZIndex set by a host. Fields are set directly rather than through IsSelected or
        /// SetHighlighted, so only the single UpdateStyle call at the end restyles. The style in
        /// Appearance is kept.
        /// </summary>
        public void Reset()
        {
            this.GuideLine = null;
			this._isSelected = false;
            this._isHighlighted = false;

            this.Body.Tag = null;
            this.Body.ToolTip = null;
            this.Body.X1 = this.Body.Y1 = this.Body.X2 = this.Body.Y2 = 0;

            ResetLabel(this.StartLabel);
            ResetLabel(this.EndLabel);

            ClearValue(ZIndexProperty);
            UpdateStyle();
        }

        /// <summary>
        /// Builds a hidden Border around a TextBlock, which Place later makes visible. Only the
        /// text block reports hover, so the line body itself never raises HoverChanged.
        /// </summary>
        private Border CreateLabel()
        {
            var textBlock = new TextBlock
            {
                TextAlignment = TextAlignment.Left,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Margin = new Thickness(-1),
                Cursor = Cursors.Cross,
                SnapsToDevicePixels = true,
                UseLayoutRounding = true,
                RenderTransformOrigin = new Point(0.0, 1.0)
            };

            var border = new Border
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Child = textBlock,
                Visibility = Visibility.Hidden
            };

            textBlock.MouseEnter += (s, e) => OnLabelMouseEnter();
			textBlock.MouseLeave += (s, e) => OnLabelMouseLeave();

            return border;
        }

        private void OnLabelMouseEnter()
        {
			this.SetHighlighted(true);
			this.HoverChanged?.Invoke(this, true);
        }

        private void OnLabelMouseLeave()
        {
            this.SetHighlighted(false);
            this.HoverChanged?.Invoke(this, false);
        }

        public event Action<GuideLineControl, bool> HoverChanged;

        /// <summary>
        /// A highlighted line takes the Highlight brush at thickness 3 whether selected or not; a
        /// selected one takes SelectedLine at 3, and any other takes NormalLine at 1. Labels are
        /// restyled in the same pass, start and end each with their own text brush.
        /// </summary>
        private void UpdateStyle()
        {
            if (this._isHighlighted)
            {
                this.Body.Stroke = this._appearance.Highlight;
                this.Body.StrokeThickness = 3;
            }
            else
            {
                this.Body.Stroke = this._isSelected ? this._appearance.SelectedLine : this._appearance.NormalLine;
                this.Body.StrokeThickness = this._isSelected ? 3 : 1;
            }

            StyleLabel(this.StartLabel, this._appearance.StartText);
            StyleLabel(this.EndLabel, this._appearance.EndText);
        }

        /// <summary>
        /// With highlight on, the label gets a 3-pixel Highlight border and 12-point text;
        /// otherwise no border and 9-point text. Text is bold when highlighted or selected, and the
        /// background follows selection only, so a highlighted unselected label keeps
        /// LabelBackground.
        /// </summary>
        private void StyleLabel(Border border, Brush foreground)
        {
            var textBlock = (TextBlock)border.Child;
            border.BorderThickness = this._isHighlighted ? new Thickness(3) : new Thickness(0);
            border.BorderBrush = this._isHighlighted ? this._appearance.Highlight : null;
            textBlock.FontSize = this._isHighlighted ? 12 : 9;
            textBlock.FontWeight = ((this._isHighlighted || this._isSelected) ? FontWeights.Bold : FontWeights.Normal);
            textBlock.Background = this._isSelected ? this._appearance.SelectedLabelBackground : this._appearance.LabelBackground;
            textBlock.Foreground = foreground;
            textBlock.MinWidth = this._appearance.LabelMinWidth;
        }

        private void SetLabelContent(Border border, GuideLineVO guideLine, string text, string toolTip)
        {
            border.Tag = guideLine;

            var textBlock = (TextBlock)border.Child;
            textBlock.Text = text;
            textBlock.ToolTip = toolTip;
            textBlock.Tag = guideLine;
        }

        /// <summary>
        /// Undoes what SetLabelContent, Place and the layer's rotation set: the tag, visibility,
        /// any bound or directly set render transform, and the Canvas position.
        /// </summary>
        private static void ResetLabel(Border border)
        {
            border.Tag = null;
            border.Visibility = Visibility.Hidden;

            BindingOperations.ClearBinding(border, RenderTransformProperty);
            border.ClearValue(RenderTransformProperty);
            border.ClearValue(LeftProperty);
            border.ClearValue(TopProperty);

            if (border.Child is TextBlock textBlock)
            {
                textBlock.Tag = null;
                textBlock.Text = null;
                textBlock.ToolTip = null;
            }
        }

        public double LineDirection { get; private set; }

        /// <summary>
        /// Both labels are placed with their top-left at a line end, lifted by LabelLift in the
        /// rotating case; the layer applies rotation afterwards from LineDirection.
        /// </summary>
        public void Place(Point start, Point end, bool labelsRotate, bool showLabels)
        {
            this.Body.X1 = start.X;
            this.Body.Y1 = start.Y;
            this.Body.X2 = end.X;
            this.Body.Y2 = end.Y;

            // Screen y grows downward, so Atan2 gives a positive angle for lines heading down:
            // start (0,0) to end (0,10) gives π/2, about 1.5708, and 1.5713 once the small offset
            // is added, and the offset takes part in every quadrant check made on LineDirection.
            this.LineDirection = Math.Atan2(end.Y - start.Y, end.X - start.X) + 0.0005;

            Point startLabelPoint = start;
            Point endLabelPoint = end;

            // Quadrant() comes from the infrastructure extensions; the same odd-quadrant test
            // picks the bottom-left origin in the layer's SetRotationTransformation.
            if (labelsRotate && this.LineDirection.Quadrant() % 2 == 1)
            {
                startLabelPoint.Y -= LabelLift;
                endLabelPoint.Y -= LabelLift;
            }

            SetLeft(this.StartLabel, startLabelPoint.X);
            SetTop(this.StartLabel, startLabelPoint.Y);
            SetLeft(this.EndLabel, endLabelPoint.X);
            SetTop(this.EndLabel, endLabelPoint.Y);

            // Both labels share one visibility; with showLabels false they are hidden but keep the
            // positions just set.
            var visibility = showLabels ? Visibility.Visible : Visibility.Hidden;
            this.StartLabel.Visibility = visibility;
            this.EndLabel.Visibility = visibility;
        }
    }
}
