using System;
using ELREVEX.Infrastructure.VO;
using Prism.Commands;

namespace ELREVEX.Views.GPS.GeoPlot
{
    /// <summary>
    ///     The concrete <see cref="IGuideGridDialogController" /> — the dialog
    ///     half of the edit session: builds the view-model and window through
    ///     <see cref="IGuideGridDialogFactory" />, wires the view-model's
    ///     Create/Closed commands into this controller's own events, and tears
    ///     the window down.
    /// </summary>
    public sealed class GuideGridDialogController : IGuideGridDialogController
    {
        private readonly IGuideGridDialogFactory _factory;

        private GuideGridDialog _dialog;
        private bool            _disposed;

        /// <summary>
        /// <paramref name="factory" /> is required —
        /// <see cref="GuideGridDialogController" /> has no safe default.
        /// </summary>
        public GuideGridDialogController(IGuideGridDialogFactory factory)
        {
            _factory = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        /// <summary>The open edit session's view-model (<see cref="IGuideGridDialogController" />).</summary>
        public GuideGridDialogViewModel ViewModel { get; private set; }

        /// <summary>
        /// The user confirmed the dialog (<see cref="IGuideGridDialogController" />).
        /// </summary>
        public event Action CreateRequested;

        /// <summary>
        /// The dialog was closed, or <see cref="Close" /> was called with no
        /// dialog open (<see cref="IGuideGridDialogController" />).
        /// </summary>
        public event Action Closed;

        /// <summary>
        ///     Build the view-model and the dialog window from the factory and
        ///     wire the dialog's commands (<see cref="IGuideGridDialogController" />).
        /// </summary>
        public void Open(GuideGridVO existing)
        {
            ViewModel = _factory.CreateViewModel(existing);
            _dialog = _factory.GetOrCreateDialog();
            // A reused window receives the new view-model, replacing the one it was built with.
            _dialog.ViewModel = ViewModel;

            // The commands are assigned after the view-model is attached to the dialog.
            ViewModel.ClosedCommand = new DelegateCommand(() => Closed?.Invoke());
            ViewModel.CreateCommand = new DelegateCommand(() => CreateRequested?.Invoke());
        }

        /// <summary>Show the dialog (<see cref="IGuideGridDialogController" />).</summary>
        public void Show() => _dialog?.Show();

        /// <summary>
        /// Close the dialog; with no dialog open, signal <see cref="Closed" />
        /// directly (<see cref="IGuideGridDialogController" />).
        /// </summary>
        public void Close()
        {
            if (_dialog != null)
                _dialog.Close();
            else if (!_disposed)
                Closed?.Invoke();
        }

        /// <summary>
        ///     Detach the closed wiring and close every open guide-grid dialog
        ///     (<see cref="IGuideGridDialogController" />).
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;

            if (ViewModel != null)
                ViewModel.ClosedCommand = null;

            // The dialog reference is dropped before the windows close, so any later Close call
            // goes through the no-dialog branch, which is silenced by _disposed.
            _dialog = null;
            _factory.CloseAll();
        }
    }
}
