/*
 * A Prism event and payload carrying the list of loaded surveys.
 */
using System.Collections.Generic;
using ELREVEX.Infrastructure.VO;
using Prism.Events;

namespace ELREVEX.Infrastructure.Events.Survey
{
    public class SurveyListLoadedEvent : PubSubEvent<SurveyListLoadedArgs> { }

    public class SurveyListLoadedArgs
    {
        /// <summary>
        /// Starts as an empty list, so subscribers get no null unless the publisher replaces it.
        /// </summary>
        public List<SurveyVO> SurveyList { get; set; } = new List<SurveyVO>();
    }
}
