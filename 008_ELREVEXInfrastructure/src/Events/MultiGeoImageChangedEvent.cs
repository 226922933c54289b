namespace ELREVEX.Infrastructure.Events
{
    public class MultiGeoImageChangedEvent : Prism.Events.PubSubEvent<MultiGeoImageChangedEventArgs>
    {
        // Nothing, just here to make the event bus trigger.
    }

    /// <summary>
    /// Adds the multi-image model on top of the single-image fields.
    /// </summary>
    public class MultiGeoImageChangedEventArgs : GeoImageChangedEventArgs
    {
        public object MultiGeoImageModel;
    }
}
