using System;
using System.Linq;
using System.Windows;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.GPS.GeoPlot
{
    /// <summary>
    ///     The concrete <see cref="IGuideGridDialogFactory" /> — builds the
    ///     dialog's view-model and owns its window-singleton lifecycle
    ///     (Application.Current.Windows is the registry; no cached instance).
    /// </summary>
    /// <remarks>
    ///     The view-model's pixel-size and coordinate conversions ride the
    ///     caller's <see cref="IMapMeasurement" />/<see cref="IProjectionContext" />,
    ///     so this factory threads them through.
    /// </remarks>
    public sealed class GuideGridDialogFactory : IGuideGridDialogFactory
    {
        private const double DefaultLineSpacing = 10.0;
        private const double DefaultTieSpacing  = 50.0;

        private readonly IMapMeasurement    _measurement;
        private readonly IProjectionContext _projectionContext;

        /// <summary>
        /// <paramref name="measurement" /> and <paramref name="projectionContext" />
        /// are required — <see cref="GuideGridDialogFactory" /> has no safe default.
        /// </summary>
        public GuideGridDialogFactory(IMapMeasurement measurement, IProjectionContext projectionContext)
        {
            _measurement       = measurement       ?? throw new ArgumentNullException(nameof(measurement));
            _projectionContext = projectionContext ?? throw new ArgumentNullException(nameof(projectionContext));
        }

        /// <summary>Build the view-model for the edit (<see cref="IGuideGridDialogFactory" />).</summary>
        public GuideGridDialogViewModel CreateViewModel(GuideGridVO existing) =>
            new GuideGridDialogViewModel(_measurement, _projectionContext)
            {
                GridName    = existing?.Name        ?? "Grid",
                LineSpacing = existing?.LineSpacing ?? DefaultLineSpacing,
                TieSpacing  = existing?.TieSpacing  ?? DefaultTieSpacing,
                KeepSpacing = true
            };

        /// <summary>Get the session's dialog window (<see cref="IGuideGridDialogFactory" />).</summary>
        public GuideGridDialog GetOrCreateDialog()
        {
            // The open windows act as the registry, so at most one guide-grid dialog is reused
            // across sessions.
            GuideGridDialog existing = Application.Current.Windows
                                                  .OfType<GuideGridDialog>()
                                                  .FirstOrDefault();

            if (existing == null)
                return new GuideGridDialog(new GuideGridDialogViewModel(_measurement, _projectionContext));

            if (existing.WindowState == WindowState.Minimized)
                existing.WindowState = WindowState.Normal;

            return existing;
        }

        /// <summary>
        /// Close every open guide-grid dialog window
        /// (<see cref="IGuideGridDialogFactory" />).
        /// </summary>
        public void CloseAll()
        {
            foreach (GuideGridDialog window in Application.Current.Windows
                                                    .OfType<GuideGridDialog>()
                                                    .ToList())
            {
                window.Close();
            }
        }
    }
}
