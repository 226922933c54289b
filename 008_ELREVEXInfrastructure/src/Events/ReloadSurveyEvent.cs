/*
 * Prism event and payload sent around a survey reload. The same args type is published with
 * IsBeforeLoad true before the load and false after it.
 */
using Prism.Events;
using ELREVEX.Infrastructure.VO;


namespace ELREVEX.Infrastructure.Events
{
    public class ReloadSurveyEvent : PubSubEvent<ReloadSurveyEventArgs>
    {
    }

    public class ReloadSurveyEventArgs
    {
        /// <summary>
        /// The initializer is always overwritten by the constructor's isBefore. IsAfterLoad is
        /// simply its negation, so exactly one of the two is true.
        /// </summary>
        public bool IsBeforeLoad { get; } = true;
        public bool IsAfterLoad => !IsBeforeLoad;

        public ReloadSurveyEventArgs(SurveyVO survey, bool isBefore, bool isLoadCancelled = false)
        {
            Survey = survey;
            IsBeforeLoad = isBefore;
            IsLoadCancelled = isLoadCancelled;
        }

        public SurveyVO Survey { get; set; }
        public bool IsLoadCancelled { get; }
    }
}
