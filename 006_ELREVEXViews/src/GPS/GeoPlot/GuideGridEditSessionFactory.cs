namespace ELREVEX.Views.GPS.GeoPlot
{
    /// <summary>
    ///     The concrete <see cref="IGuideGridEditSessionFactory" /> — the one
    ///     place that knows which concretes compose an edit session (the
    ///     <see cref="IGuideGridEditSession" /> pair: the avatar half off the
    ///     model's projection context and measurement, the dialog half).
    /// </summary>
    public sealed class GuideGridEditSessionFactory : IGuideGridEditSessionFactory
    {
        /// <summary>Build the edit-session composite (<see cref="IGuideGridEditSessionFactory" />).</summary>
        public IGuideGridEditSession Create(IGeoPlotPresentationModel model, GuideGridControl control) =>
            new GuideGridEditSession(
                new GuideGridAvatarController(model, model.Measurement, control),
                new GuideGridDialogController(new GuideGridDialogFactory(model.Measurement, model)));
    }
}
