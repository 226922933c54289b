/*
 * A small user control that shows a link name and a status text, with a brush for the status and
 * an optional style for each text. All five values are dependency properties, so a parent can set
 * them in XAML or bind them, and each has a registered default that applies until it is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELREVEX.Views.Setup
{
    /// <summary>
    /// XAML interaction logic for SmallLinkStatusIndicator.xaml
    /// </summary>
    public partial class SmallLinkStatusIndicator : UserControl
    {
        /// <summary>
        /// Defaults to black; this default brush is one instance shared by every indicator that
        /// does not set its own.
        /// </summary>
        public static readonly DependencyProperty StatusBrushProperty =
            DependencyProperty.Register( "StatusBrush",
                                         typeof( Brush ),
                                         typeof( SmallLinkStatusIndicator ),
                                         new FrameworkPropertyMetadata( new SolidColorBrush( Colors.Black ) ) );

        /// <summary>
        /// Defaults to an ellipsis until a status is set.
        /// </summary>
        public static readonly DependencyProperty StatusTextProperty =
            DependencyProperty.Register( "StatusText",
                                         typeof( string ),
                                         typeof( SmallLinkStatusIndicator ),
                                         new FrameworkPropertyMetadata( "..." ) );

        /// <summary>
        /// Defaults to an empty name.
        /// </summary>
        public static readonly DependencyProperty LinkNameTextProperty =
            DependencyProperty.Register( "LinkNameText",
                                         typeof( string ),
                                         typeof( SmallLinkStatusIndicator ),
                                         new FrameworkPropertyMetadata( "" ) );

        /// <summary>
        /// Both style properties default to null, so no style is supplied unless a caller sets one.
        /// </summary>
        public static readonly DependencyProperty StatusTextStyleProperty =
            DependencyProperty.Register( "StatusTextStyle",
                                         typeof( Style ),
                                         typeof( SmallLinkStatusIndicator ),
                                         new FrameworkPropertyMetadata( null ) );

        public static readonly DependencyProperty LinkNameTextStyleProperty =
            DependencyProperty.Register( "LinkNameTextStyle",
                                         typeof( Style ),
                                         typeof( SmallLinkStatusIndicator ),
                                         new FrameworkPropertyMetadata( null ) );


        /// <summary>
        ///Initializes a new instance of the <see cref="SmallLinkStatusIndicator" /> class.
        /// </summary>
        public SmallLinkStatusIndicator( )
        {
            InitializeComponent( );

            // With the control as its own DataContext, bindings in its XAML without a source
            // resolve against these properties. A binding a parent places on this control without
            // a source also resolves against the control, not the parent's DataContext.
            DataContext = this;
        }






        public Brush StatusBrush
        {
            get => ( Brush )GetValue( StatusBrushProperty );
            set => SetValue( StatusBrushProperty, value );
        }

        public string StatusText
        {
            get => ( string )GetValue( StatusTextProperty );
            set => SetValue( StatusTextProperty, value );
        }

        public string LinkNameText
        {
            get => ( string )GetValue( LinkNameTextProperty );
            set => SetValue( LinkNameTextProperty, value );
        }

        public Style StatusTextStyle
        {
            get => ( Style )GetValue( StatusTextStyleProperty );
            set => SetValue( StatusTextStyleProperty, value );
        }


        public Style LinkNameTextStyle
        {
            get => ( Style )GetValue( LinkNameTextStyleProperty );
            set => SetValue( LinkNameTextStyleProperty, value );
        }
    }
}
