using System;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.GPS.GeoPlot
{
    /// <summary>
    ///     The concrete <see cref="IGuideGridEditSession" /> — composes the
    ///     map-side half (<see cref="IGuideGridAvatarController" />) and the
    ///     dialog half (<see cref="IGuideGridDialogController" />), and owns
    ///     the start-up ordering between them.
    /// </summary>
    public sealed class GuideGridEditSession : IGuideGridEditSession
    {
        private readonly IGuideGridAvatarController _avatar;
        private readonly IGuideGridDialogController _dialog;
        private bool _disposed;

        /// <summary>
        /// <paramref name="avatar" /> and <paramref name="dialog" /> are
        /// required — <see cref="GuideGridEditSession" /> has no safe default.
        /// </summary>
        public GuideGridEditSession(
            IGuideGridAvatarController avatar,
            IGuideGridDialogController dialog)
        {
            _avatar = avatar ?? throw new ArgumentNullException(nameof(avatar));
            _dialog = dialog ?? throw new ArgumentNullException(nameof(dialog));

            _dialog.CreateRequested += OnCreateRequested;
            _dialog.Closed          += OnDialogClosed;
        }

        /// <summary>
        /// The user confirmed draw-from-dialog (<see cref="IGuideGridEditSession" />).
        /// </summary>
        public event Action<GuideGridArgs> CommitRequested;

        /// <summary>
        /// The dialog closed (<see cref="IGuideGridEditSession" />).
        /// </summary>
        public event Action Closed;

        /// <summary>
        ///     Open the session in a fixed order
        ///     (<see cref="IGuideGridEditSession" />): an existing grid is
        ///     placed on the avatar before the dialog opens, the view-model is
        ///     bound and seeded, the avatar is wired, and the dialog is shown last.
        /// </summary>
        public void Start(GuideGridVO existing)
        {
            // The avatar is sized before binding, so the pixel size does not depend on any
            // view-model.
            if (existing != null)
                _avatar.PlaceForEdit(existing);

            _dialog.Open(existing);

            GuideGridDialogViewModel vm = _dialog.ViewModel;
            _avatar.Bind(vm);

            if (existing != null)
                vm.UpdateFromView(existing.Width, existing.Height, existing.Bearing, existing.Start);
            else
            {
                // For a new grid, the dialog takes its values from the reticule's default box.
                _avatar.SyncFromAvatar();   // the default box's geometry
                _avatar.UpdateSpacing();
            }

            _avatar.Start();

            if (existing != null)
            {
                // The avatar is re-applied after wiring, so the existing grid's bearing and
                // position reach the reticule. The pivot is restored after this, because applying
                // the geometry re-seats the box.
                _avatar.ApplyDialog();

                // Put the stored pivot marker back on the avatar.
                if (existing.Pivot != null)
                    _avatar.RestorePivot(existing.Pivot);
            }

            _dialog.Show();
        }

        /// <summary>Cancel the session (<see cref="IGuideGridEditSession" />).</summary>
        public void Cancel() => _dialog.Close();

        private void OnCreateRequested()
        {
            GuideGridDialogViewModel vm = _dialog.ViewModel;

            if (vm == null)
                return;

            CommitRequested?.Invoke(new GuideGridArgs
                                    {
                                        Name        = vm.GridName,
                                        LineSpacing = vm.LineSpacing,
                                        TieSpacing  = vm.TieSpacing,
                                        Bearing     = vm.Bearing,
                                        Start       = vm.Start,
                                        Width       = vm.GridWidth,
                                        Height      = vm.GridHeight,
                                        Pivot       = vm.Pivot
                                    });
        }

        private void OnDialogClosed() => Closed?.Invoke();

        /// <summary>
        ///     Detach the wiring and dispose both halves
        ///     (<see cref="IGuideGridEditSession" />).  The dialog is detached
        ///     before it is closed.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;

            _dialog.CreateRequested -= OnCreateRequested;
            _dialog.Closed          -= OnDialogClosed;

            // Disposing the dialog closes its windows; the handlers are already detached, so
            // closing raises no session Closed.
            _dialog.Dispose();

            // Map-side half last.
            _avatar.Dispose();
        }
    }
}
