/*
 * A Prism event whose payload is the SurveyVO of a new database.
 */
using Prism.Events;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Infrastructure;

namespace ELREVEX.Infrastructure.Events.Database
{
    public class NewDatabaseEvent : PubSubEvent<SurveyVO> { }
}
