/*
 * Event and payload for a geo image change: the id, the image type, an untyped model and the
 * DataAction applied.
 */
using System;

namespace ELREVEX.Infrastructure.Events
{
    public class GeoImageChangedEvent : Prism.Events.PubSubEvent<GeoImageChangedEventArgs>
    {

    }

    public class GeoImageChangedEventArgs : EventArgs
    {
        public Int32 ImageId;
        public GeoImageType ImageType;
        public object GeoImageModel;
        public DataAction Action;
    }

}
