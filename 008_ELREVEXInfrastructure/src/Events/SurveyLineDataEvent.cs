/*
 * A Prism event and payload pairing a SurveyLineVO with the DataAction applied to it.
 */
using System;
using Prism.Events;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Infrastructure.Events
{
    public class SurveyLineDataEvent : PubSubEvent<SurveyLineDataEventArgs> { }

    public class SurveyLineDataEventArgs
    {
        public SurveyLineDataEventArgs(SurveyLineVO surveyLine, DataAction action)
        {
            SurveyLine = surveyLine;
            // Both values are set here but remain publicly settable afterwards.
            Action = action;
        }

        public SurveyLineVO SurveyLine { get; set; }

        public DataAction Action { get; set; }
    }
}
