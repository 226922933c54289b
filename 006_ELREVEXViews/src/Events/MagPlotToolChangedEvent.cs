/*
 * Defines the Prism event for switching the mag plot tool; its payload pairs the publishing object
 * with the newly selected IMagPlotTool.
 */
using ELREVEX.Views.MagPlot.Tools;
using Prism.Events;

namespace ELREVEX.Views.Events;

public class MagPlotToolChangedEvent : PubSubEvent<MagPlotChangeToolEventArgs> { }

public class MagPlotChangeToolEventArgs
{
    public MagPlotChangeToolEventArgs(object sender, IMagPlotTool selectedTool)
    {
        Sender = sender;
        SelectedTool = selectedTool;
    }

    public object Sender { get; set; }

    public IMagPlotTool SelectedTool { get; set; }
    
}
