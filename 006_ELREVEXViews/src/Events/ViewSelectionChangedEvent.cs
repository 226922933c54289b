/*
 * Defines a Prism event for a change of the selected marker in a view; its payload carries the
 * sender and the selected MarkerVO.
 */
using ELREVEX.Infrastructure.VO;
using Prism.Events;
using System;

namespace ELREVEX.Views.Events;

public class ViewSelectionChangedEvent : PubSubEvent<ViewSelectionChangedEventArgs>
{
}

public class ViewSelectionChangedEventArgs
{

    public ViewSelectionChangedEventArgs(Object sender, MarkerVO selectedMarkerVO)
    {
        Sender = sender;
        SelectedMarkerVO = selectedMarkerVO;
    }

    public object Sender { get; set; }

    public MarkerVO SelectedMarkerVO { get; set; }
}
