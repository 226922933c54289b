/*
 * A Prism event whose payload is the SurveyVO of a restored survey.
 */
using ELREVEX.Infrastructure.VO;
using Prism.Events;

namespace ELREVEX.Infrastructure.Events
{
    public class RestoreSurveyCompleteEvent : PubSubEvent<SurveyVO> { }
}
