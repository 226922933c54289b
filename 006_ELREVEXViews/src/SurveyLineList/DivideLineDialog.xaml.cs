/*
 * Collects the arguments for splitting one survey line in a WPF dialog. The constructor creates a
 * SplitSurveyLineArgs and makes it the DataContext, so bound controls edit it directly. Line and
 * LineHeading pass straight through to it. Line must be set before the window loads, because the
 * Loaded handler builds the title from its name. The action button sets DialogResult to true,
 * which closes a modally shown dialog and reports acceptance.
 */
using System;
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands.Survey;
using ELREVEX.Infrastructure.VO;


namespace ELREVEX.Views.SurveyLineList
{
    /// <summary>
    /// Interaction logic for DivideLineDialog.xaml
    /// </summary>
    public partial class DivideLineDialog : Window
    {
        public DivideLineDialog()
        {
            InitializeComponent();
            Closed += DivideLineDialog_Closed;
            Args= new SplitSurveyLineArgs();
            DataContext = Args;
            this.Loaded += DivideLineDialog_Loaded;
        }

        private void DivideLineDialog_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = "Split Line " + Line.LineName;
        }

        public SurveyLineVO Line
        {
            get { return Args.Line; } 
            set {  Args.Line = value; }
        }

        public double LineHeading
        {
            get { return Args.LineHeading; }
            set { Args.LineHeading = value; }
        }

        /// <summary>
        /// DataContext stays bound to the instance created in the constructor, so assigning a new
        /// Args later does not rebind the controls.
        /// </summary>
        public SplitSurveyLineArgs Args{ get; set; }

        private void DivideLineDialog_Closed(object sender, EventArgs e)
        {
            if (DialogResult ?? false)
            {
                Args.Line = Line;
            }
        }


        private void DoitButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
