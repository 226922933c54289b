/*
 * Wraps a survey line value object with a bindable IsSelected flag. As a DependencyObject it is
 * tied to the thread that created it.
 */
using ELREVEX.Infrastructure.VO;
using System.Windows;

namespace ELREVEX.Views.Analysis
{
    public class SurveyLineVM: DependencyObject
    {
        public SurveyLineVM(SurveyLineVO vo)
        {
            SurveyLineVO = vo;
        }

        public SurveyLineVO SurveyLineVO { get; set; }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// The metadata default of true means every newly wrapped survey line starts selected.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(SurveyLineVM), new PropertyMetadata(true));
    }
}
