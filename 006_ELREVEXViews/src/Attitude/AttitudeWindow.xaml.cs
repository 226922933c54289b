/*
 * Hosts the attitude indicator for the presentation model held in DataContext. Pitch and roll
 * calls pass straight to the indicator control. Every resize recomputes ShouldShowData, so data is
 * shown only while the indicator is larger than 200 px in both directions.
 */
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;

namespace ELREVEX.Views.Attitude
{
    /// <summary>
    /// Interaction logic for AttitudeWindow.xaml
    /// </summary>
    public partial class AttitudeWindow : Window, IAttitudeView
    {
        public AttitudeWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to true, and is then recomputed on each size change of the window.
        /// </summary>
        public static readonly DependencyProperty ShouldShowDataProperty =
            DependencyProperty.Register("ShouldShowData", typeof(bool), typeof(AttitudeWindow),
                new FrameworkPropertyMetadata(true, OnShouldShowDataChanged));

        public IAttitudePresentationModel Model
        {
            get { return (IAttitudePresentationModel)this.DataContext; }
            set { this.DataContext = value; }
        }

        public void UpdatePitch(double pitch)
        {
            this.AttitudeIndicator.UpdatePitch(pitch);
        }

        public void UpdateRoll(double roll)
        {
            this.AttitudeIndicator.UpdateRoll(roll);
        }

        public bool ShouldShowData
        {
            get { return (bool)GetValue(ShouldShowDataProperty); }
            set { SetValue(ShouldShowDataProperty, value); }
        }

        static void OnShouldShowDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (AttitudeWindow)d;
            var oldShouldShowData = (bool)e.OldValue;
            var newShouldShowData = source.ShouldShowData;
            source.OnShouldShowDataChanged(oldShouldShowData, newShouldShowData);
        }

        protected virtual void OnShouldShowDataChanged(bool oldShouldShowData, bool newShouldShowData)
        {
        }

        private void AttitudeWindow_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Both sides must be strictly above 200, so 250×180 gives false and 200×300 also gives
            // false.
            ShouldShowData = AttitudeIndicator.ActualWidth > 200 && AttitudeIndicator.ActualHeight > 200;
        }

        private void SetAltMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            // This runs the shared command with no parameter to open the dialog for choosing main
            // sensors.
            ViewCommands.ShowSetMainSensorsDialogCommand.Execute(null);
        }
    }
}
