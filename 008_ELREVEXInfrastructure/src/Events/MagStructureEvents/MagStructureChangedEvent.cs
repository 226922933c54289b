/*
 * A Prism event and payload announcing a changed MagStructure.
 */
using System;
using Prism.Events;

namespace ELREVEX.Infrastructure.Events.MagStructureEvents
{
    public class MagStructureChangedEventArgs : EventArgs
    {
        public MagStructure CurrentMagStructure { get; set; }

        public MagStructureChangedEventArgs(MagStructure struc)
        {
            // The payload holds a deep copy, so later changes to the publisher's structure do not
            // reach subscribers.
            CurrentMagStructure = struc.DeepCopy();
        }
    }

    public class MagStructureChangedEvent : PubSubEvent<MagStructureChangedEventArgs> { }
}
