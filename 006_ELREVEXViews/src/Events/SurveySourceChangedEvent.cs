/*
 * Defines a Prism event for a change of survey source; its payload holds the publisher, the new
 * source and the one it replaced.
 */
using ELREVEX.Views.Setup;
using Prism.Events;

namespace ELREVEX.Views.Events;

public class SurveySourceChangedEvent : PubSubEvent<SurveySourceChangedEventArgs> { }

public class SurveySourceChangedEventArgs
{
    /// <summary>
    /// The old source is the first parameter but lands in PreviousSurveySource; both source
    /// properties are get-only, so they are fixed once built, while Sender stays settable.
    /// </summary>
    public SurveySourceChangedEventArgs(object sender, SurveySource oldSource, SurveySource newSource)
    {
        Sender = sender;
        SurveySource = newSource;
        PreviousSurveySource = oldSource;
    }

    public object Sender { get; set; }

    public SurveySource SurveySource { get; }

    public SurveySource PreviousSurveySource { get; }
}
