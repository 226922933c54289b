/*
 * A selection event that reuses SurveyLineDataEventArgs as its payload.
 */
using Prism.Events;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Infrastructure.Events
{
    public class SurveyLineSelectionEvent : PubSubEvent<SurveyLineDataEventArgs> { }
}
