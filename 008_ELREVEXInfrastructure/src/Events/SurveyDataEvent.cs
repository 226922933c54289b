/*
 * A Prism event and payload pairing a SurveyVO with the DataAction applied to it.
 */
using ELREVEX.Infrastructure.VO;
using Prism.Events;

namespace ELREVEX.Infrastructure.Events
{
    public class SurveyDataEvent : PubSubEvent<SurveyDataEventArgs> { }

    public class SurveyDataEventArgs
    {
        public SurveyDataEventArgs(SurveyVO svo, DataAction action)
        {
            SurveyVO = svo;
            // Both values are set here but remain publicly settable afterwards.
            Action = action;
        }

        public SurveyVO SurveyVO { get; set; }

        public DataAction Action { get; set; }
    }
}
