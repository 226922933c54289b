/*
 * Wraps an AnalysisSeries for display in the series list controls. Both the series and its current
 * value are dependency properties, so bindings see changes to either.
 */
using System.Diagnostics;
using ELREVEX.Model.Analysis;
using System.Windows;

namespace ELREVEX.Views.SeriesSelector
{
    /// <summary>
    /// The debugger shows the wrapped series' UniqueName instead of the type name.
    /// </summary>
    [DebuggerDisplay("Series = {Series.UniqueName}")]
    public class SeriesVM : DependencyObject
    {
        /// <summary>
        /// The series is stored through the dependency property, so bindings see it from
        /// construction.
        /// </summary>
        public SeriesVM(AnalysisSeries series)
        {
            Series = series;
        }

        public AnalysisSeries Series
        {
            get { return (AnalysisSeries)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }

        public static readonly DependencyProperty SeriesProperty =
            DependencyProperty.Register("Series",
                                        typeof(AnalysisSeries),
                                        typeof(SeriesVM),
                                        new FrameworkPropertyMetadata((AnalysisSeries)null));

        /// <summary>
        /// NaN until a value is assigned, which tells an unset value apart from a real zero.
        /// </summary>
        public double CurrentValue
        {
            get { return (double)GetValue(CurrentValueProperty); }
            set { SetValue(CurrentValueProperty, value); }
        }

        public static readonly DependencyProperty CurrentValueProperty =
            DependencyProperty.Register("CurrentValue",
                                        typeof(double),
                                        typeof(SeriesVM),
                                        new FrameworkPropertyMetadata(double.NaN));
    }
}
