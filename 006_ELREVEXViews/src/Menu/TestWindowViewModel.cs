using System.Windows;
using ELREVEX.Views.TimeScale;

namespace ELREVEX.Views.Menu
{
    /// <summary>
    /// The timeline test window of the menu: a window showing a timeline view of the survey.
    /// </summary>
    public class TestWindowViewModel
    {
        public TestWindowViewModel(ITimelineViewPresentationModel timeline)
        {
            Timeline = timeline;
            View = new Window
            {
                Title = "Timeline View Test",
                Width = 800,
                Height = 150,
                Content = timeline.View
            };
        }

        public ITimelineViewPresentationModel Timeline { get; }

        public Window View { get; }
    }
}
