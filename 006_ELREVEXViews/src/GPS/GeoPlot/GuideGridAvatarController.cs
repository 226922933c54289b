using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.GPS.GeoPlot
{
    /// <summary>
    ///     The "Draw Guide Grid" edit session's map-side half
    ///     (<see cref="IGuideGridAvatarController" />): owns the
    ///     <see cref="GuideGridReticule" /> that is live while the dialog is
    ///     open, plus the session's map-coupled parts — the projection-change
    ///     watcher, the host-pan watcher, the reticule→dialog push, and
    ///     bearing re-expression.  All geo→pixel math goes through the
    ///     <see cref="IProjection" /> and <see cref="IMapMeasurement" /> that
    ///     <see cref="IProjectionContext" /> exposes.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         The coordinate round-trip goes through the reticule's own
    ///         avatar anchoring (<see cref="GuideGridReticule.BoxToHost" /> /
    ///         <see cref="GuideGridReticule.Apply" />), with the shape/rotation
    ///         priority rule: only a rotation-only change edits the rotation
    ///         and leaves the avatar in place.  Pivot restore is done after
    ///         re-expression, reprojection and resize.
    ///     </para>
    ///     <para>
    ///         The reticule avatar sits inside the zoom window, whose
    ///         RenderTransform carries the current pan (<see cref="HostShift" />):
    ///         host points are compensated by that pan in both directions.
    ///         The shift is watched so the avatar follows the pan.
    ///     </para>
    /// </remarks>
    public sealed class GuideGridAvatarController : IGuideGridAvatarController
    {
        /// <summary>
        ///     The grid box's pixel size, host angle and top-left origin on the
        ///     host — internal to the re-expression math; a value type only so
        ///     <see cref="ComputePlacement" /> can return it from its validity gate.
        /// </summary>
        private readonly record struct GridPlacement(
            Size      PixelSize,
            double    HostAngle,
            Point     Origin);

        private readonly IProjectionContext _projectionContext;
        private readonly IMapMeasurement    _measure;
        private readonly GuideGridControl  _control;

        private GuideGridDialogViewModel _vm;
        private IProjection              _projection;
        private DependencyPropertyDescriptor _projectionDescriptor;
        private TranslateTransform       _shiftTransform;
        private INotifyPropertyChanged   _startNotifier;
        private bool                     _syncing;
        private bool                     _repositionQueued;
        private bool                     _disposed;

        // The dialog's geometry as of the last apply/push: a rotation-only
        // change edits the reticule's rotation and leaves the avatar in
        // place, which requires knowing which side of _vm changed.
        private double                   _lastWidthM, _lastHeightM;
        private GeoPoint                 _lastStart;

        // The bearing convention _vm.Bearing is expressed in: grid-north when
        // the measurement reports it, display-north otherwise.  Re-expressed
        // in place when the projection crosses that boundary.
        private bool                     _bearingIsGridNorth;

        /// <summary>
        /// <paramref name="projectionContext" />,
        /// <paramref name="measure" /> and <paramref name="control" /> are
        /// required — <see cref="GuideGridAvatarController" /> has no safe
        /// default.
        /// </summary>
        public GuideGridAvatarController(
            IProjectionContext projectionContext,
            IMapMeasurement    measure,
            GuideGridControl   control)
        {
            _projectionContext = projectionContext ?? throw new ArgumentNullException(nameof(projectionContext));
            _measure           = measure           ?? throw new ArgumentNullException(nameof(measure));
            _control           = control           ?? throw new ArgumentNullException(nameof(control));

            // The reticule's GeometryChanged is hooked here for the controller's whole life, so a
            // drag before Bind or Start arrives at SyncFromAvatar and is dropped there by its null
            // view-model check.
            Reticule.GeometryChanged += SyncFromAvatar;
        }

        private GuideGridReticule Reticule => _control.Reticule;

        private IMapMeasurement Measure => _measure;

        private double GridBearing(GeoPoint start, double displayBearing) =>
            _measure.DisplayToGridBearing(_projectionContext.Projection, start, displayBearing);

        /// <summary>Bind the view-model <c>Edit</c> opened (see <see cref="IGuideGridAvatarController" />).</summary>
        public void Bind(GuideGridDialogViewModel viewModel)
        {
            _vm = viewModel;
            // The bearing convention is captured at bind time; ReexpressBearingForProjection
            // compares against it later, so a projection change that crosses the grid-north
            // boundary is detected only from this baseline.
            _bearingIsGridNorth = _measure.IsGridNorth(_projectionContext.Projection);
            if (_vm != null)
                _vm.IsGridNorth = _bearingIsGridNorth;
        }

        /// <summary>
        ///     Size and seat the avatar for editing an existing grid
        ///     (<see cref="IGuideGridAvatarController" />).
        /// </summary>
        public void PlaceForEdit(GuideGridVO grid)
        {
            IProjection proj = _projectionContext.Projection;

            (double pxW, double pxH) = GuideGridGeometry.GridPixelSize(proj, grid.Start, grid.Width, grid.Height,
                                                                       GridBearing(grid.Start, grid.Bearing));

            // Both sides are clamped to at least one pixel so that a tiny or degenerate grid still
            // gives the reticule a usable box.
            Size size = new Size(Math.Max(1, pxW), Math.Max(1, pxH));
            // The pivot starts at the box centre, for example (50, 30) for a 100 x 60 box.
            Reticule.Place(size, new Point(size.Width / 2, size.Height / 2), proj.ToPoint(grid.Start));
        }

        /// <summary>
        ///     Wire the avatar to the now-bound dialog view-model
        ///     (<see cref="IGuideGridAvatarController" />).  Does NOT push the
        ///     initial geometry and does NOT restore a prior pivot — those
        ///     belong to the caller's empty/edit-open order
        ///     (<see cref="RestorePivot" />, <see cref="GuideGridDialogViewModel.UpdateFromView" />).
        /// </summary>
        public void Start()
        {
            if (_vm == null)
                return;

            _vm.GeometryChanged += ApplyDialog;

            // A start location that does not raise PropertyChanged is simply not watched; edits to
            // it then reach the avatar only through GeometryChanged.
            if (_vm.StartLocation is INotifyPropertyChanged notifier)
            {
                _startNotifier                  =  notifier;
                _startNotifier.PropertyChanged += OnStartLocationChanged;
            }

            // This is called after the GeometryChanged hook, so projection and pan watching begin
            // only once a view-model exists.
            WatchProjection();
        }

        /// <summary>
        ///     Put the pivot marker back at a stored pivot
        ///     (<see cref="IGuideGridAvatarController" />).
        /// </summary>
        public void RestorePivot(GeoPoint pivot)
        {
            if (pivot == null)
                return;

            Reticule.SetPivotHost(_projectionContext.Projection.ToPoint(pivot) - HostShift());
        }

        /// <summary>
        /// Re-apply dialog values to the live reticule
        /// (<see cref="IGuideGridAvatarController" />).
        /// </summary>
        public void ApplyDialog() => UpdateReticule(false);

        private void OnStartLocationChanged(object sender, PropertyChangedEventArgs e) => ApplyDialog();

        private void UpdateReticule(bool reproject)
        {
            if (_vm == null || _syncing)
                return;

            // The reticule edit raises GeometryChanged, and the _syncing flag keeps SyncFromAvatar
            // from echoing that change straight back into the dialog.
            WhileSyncing(() => ApplyToReticule(reproject));
        }

        private void ApplyToReticule(bool reproject)
        {
            if (ComputePlacement() is not { } placement)
                return;

            // A reprojection always takes the full placement path, even when the dialog's values
            // did not change, because the pixel shape itself has changed.
            bool rotationOnly = !reproject && IsBearingOnlyChange();

            if (rotationOnly)
                RotateAboutPivot(placement);
            else
                PinTopLeftToOrigin(placement);

            UpdateSpacing();

            // After a rotation about the pivot the box has moved, so the
            // dialog's values are read back out of where the avatar now sits.
            if (rotationOnly)
                PushReticuleToDialog();

            // This snapshot becomes the baseline for the next IsBearingOnlyChange, so it is taken
            // after any push-back, using the values the dialog now holds.
            RememberDialogGeometry();
        }

        // The grid box's placement for the dialog's current geometry, from
        // the projection's expression of it: its pixel size, its host angle
        // (the box's own RenderTransform angle, clockwise from up), and the
        // box's top-left on the host.
        private GridPlacement? ComputePlacement()
        {
            IProjection proj  = _projectionContext.Projection;
            GeoPoint    start = _vm.Start;

            // _vm.Bearing is display-convention; re-express it in the grid frame.
            double gridBearing = GridBearing(start, _vm.Bearing);

            (double pxW, double pxH) = GuideGridGeometry.GridPixelSize(proj, start, _vm.GridWidth, _vm.GridHeight, gridBearing);

            // A null result leaves the reticule and the remembered geometry untouched, so a size
            // below one pixel is skipped rather than collapsing the box.
            if (pxW < 1 || pxH < 1)
                return null;

            // Pan-compensated host frame: subtract the live shift from every
            // host point so the angle/origin below are quantities the avatar
            // box's own RenderTransform can carry directly.
            Vector             shift = HostShift();
            Point              topLeft = proj.ToPoint(start) - shift;

            // The host angle is solved from where a step along the bearing
            // actually lands on the host, not assumed from the bearing.
            double bearingRad = gridBearing * Math.PI / 180;
            // The step length is clamped to at least 1 m so that a zero height still gives a
            // direction to measure the angle from.
            double tieM       = Math.Max(_vm.GridHeight, 1);
            Vector stepGrid   = proj.ToPoint(GuideGridGeometry.OffsetMeters(start, tieM, bearingRad)) - shift - topLeft;

            // The angle is measured clockwise from screen-up, because host y grows downward. For
            // example, a step of (10, -10) gives 45 degrees.
            double hostAngle = Math.Atan2(stepGrid.X, -stepGrid.Y) * 180 / Math.PI;

            return new GridPlacement(new Size(pxW, pxH), hostAngle, topLeft);
        }

        /// <summary>
        /// This is false until the first snapshot exists. Size must match within 1e-6 m and the
        /// start within 1e-9 degrees; a change to any of them is treated as a change of shape.
        /// </summary>
        private bool IsBearingOnlyChange() =>
            _lastStart != null && Math.Abs(_vm.GridWidth - _lastWidthM) < 1e-6
                               && Math.Abs(_vm.GridHeight - _lastHeightM) < 1e-6
                               && Math.Abs(_vm.Start.Latitude - _lastStart.Latitude) < 1e-9
                               && Math.Abs(_vm.Start.Longitude - _lastStart.Longitude) < 1e-9;

        // Rotation-only: keep the avatar in place and edit only the host
        // angle.  The origin is ignored: re-baking Origin while the angle
        // changes would shift the box.
        private void RotateAboutPivot(GridPlacement placement)
        {
            Reticule.SetHostAngle(placement.HostAngle);
        }

        // Shape/position change (reprojection, resize, start change, grid-north
        // toggle): pin the box's top-left corner to the placement origin.
        private void PinTopLeftToOrigin(GridPlacement placement)
        {
            Reticule.Apply(placement.PixelSize, placement.HostAngle, new Point(0, 0), placement.Origin);
        }

        private void RememberDialogGeometry()
        {
            _lastWidthM  = _vm.GridWidth;
            _lastHeightM = _vm.GridHeight;
            _lastStart   = _vm.Start;
        }

        /// <summary>
        /// Compute the reticule's line and tie pixel spacings from the dialog's
        /// spacings and the box size (<see cref="IGuideGridAvatarController" />).
        /// </summary>
        public void UpdateSpacing()
        {
            if (_vm == null)
                return;

            GuideGridReticule ret = Reticule;

            using (ret.DeferRefresh())
            {
                // Pixels per line equal box width times spacing divided by grid width. For
                // example, a 200 px box on a 100 m grid with 10 m spacing gives 20 px. A zero
                // width or zero spacing gives 0.
                ret.LineSpacingPx = _vm.GridWidth > 0 && _vm.LineSpacing > 0
                                  ? ret.Width * _vm.LineSpacing / _vm.GridWidth
                                  : 0;

                ret.TieSpacingPx = _vm.GridHeight > 0 && _vm.TieSpacing > 0
                                 ? ret.Height * _vm.TieSpacing / _vm.GridHeight
                                 : 0;
            }
        }

        /// <summary>
        ///     Push the live avatar geometry back into the dialog view-model
        ///     (<see cref="IGuideGridAvatarController" />).  Echo-guarded; does
        ///     nothing while the dialog has no view-model or while the
        ///     controller is the one driving the change.
        /// </summary>
        public void SyncFromAvatar()
        {
            if (_vm == null || _syncing)
                return;

            WhileSyncing(PushReticuleToDialog);
            // This is called even when the push was skipped because of the _syncing guard, which
            // re-baselines to the dialog's current values.
            RememberDialogGeometry();
        }

        private void PushReticuleToDialog()
        {
            IProjection     proj = _projectionContext.Projection;
            GuideGridReticule ret  = Reticule;

            // Pan-compensated host frame, as in ApplyToReticule: the reticule
            // lives inside the zoom window's RenderTransform.
            Vector shift = HostShift();

            // The shift is added here, the reverse of the subtraction in ComputePlacement, which
            // turns the avatar frame back into host coordinates for the projection.
            GeoPoint geoTopLeft = proj.ToGeoPoint(ret.BoxToHost(new Point(0, 0)) + shift);

            double bearing     = ComputeBearingFromReticule(proj, geoTopLeft, shift);
            (double w, double h) = GuideGridGeometry.GridMetersFromReticule(proj, ret);

            _vm.UpdateFromView(w, h, bearing.WrapAngle(), geoTopLeft);
            UpdateSpacing();

            // Only a pivot the user has moved is stored; otherwise it is cleared, so the default
            // centre is never persisted.
            _vm.Pivot = ret.IsPivotMoved ? proj.ToGeoPoint(ret.PivotHost + shift) : null;
        }

        // The grid's bearing in the dialog's display convention, read off the
        // box's left edge as it lands on the host now: the grid-frame bearing
        // of the edge, converted to display convention by the measurement.
        private double ComputeBearingFromReticule(IProjection proj, GeoPoint geoTopLeft, Vector shift)
        {
            // The box's bottom-left corner — Height down from the top-left
            // corner (BoxToHost) — plus the shift: the box's RenderTransform
            // sits in the zoom window's.
            GeoPoint geoTieEnd = proj.ToGeoPoint(Reticule.BoxToHost(new Point(0, Reticule.Height)) + shift);

            var (dEast, dNorth) = UtmGeometry.Delta(geoTopLeft, geoTieEnd);

            // Grid frame: the box's up direction is the reverse of the
            // top-left → bottom-left leg.
            double gridBearing = Math.Atan2(-dEast, -dNorth) * 180 / Math.PI;

            return _measure.GridToDisplayBearing(proj, geoTopLeft, gridBearing);
        }

        private void OnProjectionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_vm == null || _syncing)
                return;

            // One deferred refresh around the re-expression, rescale,
            // reprojection and pivot restore.
            using (Reticule.DeferRefresh())
            {
                // The order matters here. The bearing is re-expressed first so the size and
                // rescale use the new convention. The pivot is rescaled while the reticule still
                // has its old size. The geometry is applied next, and the pivot is restored last,
                // over the rescaled one.
                ReexpressBearingForProjection();
                ScalePivotToNewSize();
                UpdateReticule(true);
                RestorePivotFromViewModel();
            }
        }

        // When the projection switches between grid-north and display-north,
        // the dialog's bearing is re-expressed in the new convention so the
        // grid keeps its orientation on the ground.
        private void ReexpressBearingForProjection()
        {
            bool isGridNorth = _measure.IsGridNorth(_projectionContext.Projection);

            if (isGridNorth == _bearingIsGridNorth)
                return;

            _bearingIsGridNorth = isGridNorth;

            GeoPoint start      = _vm.Start;
            double   convergence = start.UtmGridConvergence();

            // Same orientation in the other frame: ± the convergence.
            double bearing = (isGridNorth ? _vm.Bearing + convergence
                                          : _vm.Bearing - convergence).WrapAngle();

            WhileSyncing(() => _vm.UpdateFromView(_vm.GridWidth, _vm.GridHeight, bearing, start));
            // IsGridNorth is set outside the syncing scope, after the bearing has been updated.
            _vm.IsGridNorth = isGridNorth;
        }

        // Re-seat the pivot marker for the avatar's new size, keeping its
        // relative position.
        private void ScalePivotToNewSize()
        {
            GuideGridReticule ret = Reticule;
            double oldW = ret.Width, oldH = ret.Height;

            var (newW, newH) = GuideGridGeometry.GridPixelSize(
                _projectionContext.Projection, _vm.Start, _vm.GridWidth, _vm.GridHeight,
                GridBearing(_vm.Start, _vm.Bearing));   // display→grid re-express

            // The rescale keeps the pivot's relative position. For example, a pivot at (50, 30) in
            // a 100 x 60 box moves to (100, 60) in a 200 x 120 box. Sizes that are zero or below
            // one pixel leave the pivot unchanged.
            if (oldW > 0 && oldH > 0 && newW >= 1 && newH >= 1)
                ret.Pivot = new Point(ret.Pivot.X * newW / oldW, ret.Pivot.Y * newH / oldH);
        }

        // Put the pivot marker back where the view-model's pivot is — the
        // inverse host shift (the parent's live pan) applies.
        private void RestorePivotFromViewModel()
        {
            GeoPoint pivot = _vm.Pivot;

            if (pivot == null)
                return;

            Point host = _projectionContext.Projection.ToPoint(pivot) - HostShift();

            WhileSyncing(() => Reticule.SetPivotHost(host));
        }

        private void OnProjectionReplaced(object sender, EventArgs e)
        {
            // Hop the dispatcher so the replacement has fully landed.
            GuideGridDialogViewModel edit = _vm;

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_disposed || edit == null || edit != _vm)
                    return;

                // Edit session still open: watch the new value.
                UnwatchCurrentProjection();
                WatchCurrentProjection();
                // A reprojection is forced, because the replacement may differ from the old
                // projection without ever raising PropertyChanged.
                OnProjectionPropertyChanged(null, null);
            }), DispatcherPriority.Render);
        }

        // The projection can be swapped at runtime as a whole.  _projection
        // therefore tracks GeoPlotPresentationModel.ProjectionProperty's
        // change notification (OnProjectionReplaced re-attaches), not a
        // one-time capture.
        private void WatchProjection()
        {
            WatchCurrentProjection();

            if (_projectionContext is GeoPlotPresentationModel source)
            {
                _projectionDescriptor = DependencyPropertyDescriptor.FromProperty(
                    GeoPlotPresentationModel.ProjectionProperty, typeof(GeoPlotPresentationModel));
                _projectionDescriptor.AddValueChanged(source, OnProjectionReplaced);
            }
        }

        private void WatchCurrentProjection()
        {
            _projection = _projectionContext.Projection;

            if (_projection == null)
                return;

            _projection.PropertyChanged += OnProjectionPropertyChanged;
            // The pan transform is re-found whenever the projection is rewatched, and
            // HookHostShift unhooks any previous transform first, so there is at most one hook.
            HookHostShift();
        }

        private void UnwatchCurrentProjection()
        {
            if (_projection == null)
                return;

            _projection.PropertyChanged -= OnProjectionPropertyChanged;
            _projection                 =  null;
        }

        private void UnwatchProjection()
        {
            UnwatchCurrentProjection();

            if (_projectionDescriptor != null)
            {
                if (_projectionContext is GeoPlotPresentationModel source)
                {
                    _projectionDescriptor.RemoveValueChanged(source, OnProjectionReplaced);
                    _projectionDescriptor = null;
                }
            }

            UnhookHostShift();
        }

        // The zoom window's RenderTransform translation (the map's current
        // pan) — the avatar is a child of that window, so host-frame points
        // must be compensated by it to land in the coordinate space the
        // avatar's own transforms work in.
        private TranslateTransform FindHostShiftTransform() =>
            _control.Parent is UIElement parent && parent.RenderTransform is TransformGroup group
                ? group.Children.OfType<TranslateTransform>().FirstOrDefault()
                : null;

        private Vector HostShift() =>
            FindHostShiftTransform() is { } t ? new Vector(t.X, t.Y) : default;

        private static readonly DependencyProperty[] ShiftProperties =
            { TranslateTransform.XProperty, TranslateTransform.YProperty };

        private void HookHostShift()
        {
            UnhookHostShift();

            if (FindHostShiftTransform() is not { } t)
                return;

            _shiftTransform = t;

            foreach (DependencyProperty p in ShiftProperties)
            {
                DependencyPropertyDescriptor.FromProperty(p, typeof(TranslateTransform))
                                            .AddValueChanged(t, OnHostShiftChanged);
            }
        }

        private void UnhookHostShift()
        {
            if (_shiftTransform == null)
                return;

            foreach (DependencyProperty p in ShiftProperties)
            {
                DependencyPropertyDescriptor.FromProperty(p, typeof(TranslateTransform))
                                            .RemoveValueChanged(_shiftTransform, OnHostShiftChanged);
            }

            _shiftTransform = null;
        }

        // Coalesced (one reposition per dispatcher cycle, however many of the
        // two property notifications fire) and deferred to Render priority:
        // the transform values are not yet final when a pan's notification
        // arrives.
        private void OnHostShiftChanged(object sender, EventArgs e)
        {
            // Both X and Y can notify for a single pan; only the first one queues work, and the
            // flag is cleared when the queued callback runs.
            if (_repositionQueued)
                return;

            _repositionQueued = true;

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                _repositionQueued = false;

                if (_disposed)
                    return;

                // A pan is handled as a full reprojection, which re-anchors the box and pivot to
                // the new shift.
                OnProjectionPropertyChanged(null, null);
            }), DispatcherPriority.Render);
        }

        private void WhileSyncing(Action action)
        {
            // The previous value is restored rather than cleared, so nested calls such as
            // ApplyToReticule inside UpdateReticule keep the outer guard active.
            bool previous = _syncing;
            _syncing      = true;

            try
            {
                action();
            }
            finally
            {
                _syncing = previous;
            }
        }

        /// <summary>Unhook every watcher (<see cref="IGuideGridAvatarController" />).</summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            // The flag is set before unhooking, so callbacks already queued on the dispatcher see
            // it and return.
            _disposed = true;

            Reticule.GeometryChanged -= SyncFromAvatar;

            if (_vm != null)
                _vm.GeometryChanged -= ApplyDialog;

            if (_startNotifier != null)
            {
                _startNotifier.PropertyChanged -= OnStartLocationChanged;
                _startNotifier                 =  null;
            }

            UnwatchProjection();
            _vm = null;
        }
    }
}
