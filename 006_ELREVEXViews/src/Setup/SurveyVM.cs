/*
 * Holds one survey's fields as dependency properties, so WPF views can bind to them, and converts
 * between them and SurveyVO. The SurveyVO constructor copies eight fields in, and ToSurveyVo
 * copies the same eight back out into a new object, so a round trip keeps each of them. A new
 * survey field has to be added as a property, in that constructor and in ToSurveyVo. As a
 * DependencyObject, an instance must be read and written on the thread that created it.
 */
#region
using System;
using System.Windows;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;

#endregion


namespace ELREVEX.Views.Setup
{
    public class SurveyVM : DependencyObject
    {
        #region Static Fields

        /// <summary>
        /// Text fields default to an empty string, so a SurveyVM made with the parameterless
        /// constructor returns "" rather than null for them.
        /// </summary>
        public static readonly DependencyProperty SurveyNameProperty =
            DependencyProperty.Register( "SurveyName",
                                         typeof( string ),
                                         typeof( SurveyVM ),
                                         new FrameworkPropertyMetadata( "" ) );

        public static readonly DependencyProperty LocationProperty =
            DependencyProperty.Register( "Location",
                                         typeof( string ),
                                         typeof( SurveyVM ),
                                         new FrameworkPropertyMetadata( "" ) );

        /// <summary>
        /// StartTime and EndTime default to the SQL minimum and maximum dates from
        /// DateTimeExtensions, so an unset survey spans the whole range those bounds allow.
        /// </summary>
        public static readonly DependencyProperty StartTimeProperty =
            DependencyProperty.Register( "StartTime",
                                         typeof( DateTime ),
                                         typeof( SurveyVM ),
                                         new FrameworkPropertyMetadata( DateTimeExtensions.SQLMinDate ) );

        public static readonly DependencyProperty EndTimeProperty =
            DependencyProperty.Register( "EndTime",
                                         typeof( DateTime ),
                                         typeof( SurveyVM ),
                                         new FrameworkPropertyMetadata( DateTimeExtensions.SQLMaxDate ) );

        public static readonly DependencyProperty SurveyorProperty =
            DependencyProperty.Register( "Surveyor",
                                         typeof( string ),
                                         typeof( SurveyVM ),
                                         new FrameworkPropertyMetadata( "" ) );

        public static readonly DependencyProperty NotesProperty =
            DependencyProperty.Register( "Notes",
                                         typeof( string ),
                                         typeof( SurveyVM ),
                                         new FrameworkPropertyMetadata( "" ) );

        public static readonly DependencyProperty DatabaseNameProperty =
            DependencyProperty.Register( "DatabaseName",
                                         typeof( string ),
                                         typeof( SurveyVM ),
                                         new FrameworkPropertyMetadata( "" ) );

        /// <summary>
        /// Zero until a SurveyVO or a setter supplies a count.
        /// </summary>
        public static readonly DependencyProperty MagReadingCountProperty =
            DependencyProperty.Register( "MagReadingCount",
                                         typeof( int ),
                                         typeof( SurveyVM ),
                                         new FrameworkPropertyMetadata( 0 ) );

        #endregion




        /// <summary>
        ///Initializes a new instance of the <see cref="SurveyVM" /> class.
        /// </summary>
        public SurveyVM( ) { }

        /// <summary>
        ///Initializes a new instance of the <see cref="SurveyVM" /> class.
        /// </summary>
        public SurveyVM( SurveyVO svo )
        {
            // Each assignment goes through SetValue, so a null text field in svo replaces the
            // empty-string default with null.
            this.SurveyName      = svo.SurveyName;
            this.Surveyor        = svo.Surveyor;
            this.StartTime       = svo.StartTime;
            this.EndTime         = svo.EndTime;
            this.Location        = svo.Location;
            this.Notes           = svo.Notes;
            this.DatabaseName    = svo.DatabaseName;
            this.MagReadingCount = svo.MagReadingCount;
        }








        public SurveyVO ToSurveyVo( )
        {
            // Returns a new SurveyVO on each call; only values and immutable string references are
            // copied, so editing the result never changes this view model.
            SurveyVO ret = new SurveyVO
                           {
                               SurveyName      = this.SurveyName,
                               Surveyor        = this.Surveyor,
                               StartTime       = this.StartTime,
                               EndTime         = this.EndTime,
                               Location        = this.Location,
                               Notes           = this.Notes,
                               DatabaseName    = this.DatabaseName,
                               MagReadingCount = this.MagReadingCount
                           };
            return ret;
        }


        /// <summary>Gets or sets the name of the survey.</summary>
        public string SurveyName
        {
            // The cast holds because the property was registered with typeof(string), and SetValue
            // rejects a value of any other type.
            get => ( string )this.GetValue( SurveyNameProperty );

            set => this.SetValue( SurveyNameProperty, value );
        }

        /// <summary>Gets or sets the location.</summary>
        public string Location
        {
            get => ( string )this.GetValue( LocationProperty );

            set => this.SetValue( LocationProperty, value );
        }


        /// <summary>Gets or sets the start time.</summary>
        public DateTime StartTime
        {
            // StartTime and EndTime are stored independently, and nothing in this class compares
            // them.
            get => ( DateTime )this.GetValue( StartTimeProperty );

            set => this.SetValue( StartTimeProperty, value );
        }

        /// <summary>Gets or sets the end time.</summary>
        public DateTime EndTime
        {
            get => ( DateTime )this.GetValue( EndTimeProperty );

            set => this.SetValue( EndTimeProperty, value );
        }

        /// <summary>Gets or sets the surveyor.</summary>
        public string Surveyor
        {
            get => ( string )this.GetValue( SurveyorProperty );

            set => this.SetValue( SurveyorProperty, value );
        }

        /// <summary>Gets or sets the notes.</summary>
        public string Notes
        {
            get => ( string )this.GetValue( NotesProperty );

            set => this.SetValue( NotesProperty, value );
        }

        /// <summary>Gets or sets the name of the database.</summary>
        public string DatabaseName
        {
            get => ( string )this.GetValue( DatabaseNameProperty );

            set => this.SetValue( DatabaseNameProperty, value );
        }

        /// <summary>Gets or sets the mag reading count.</summary>
        public int MagReadingCount
        {
            // Unboxes the int stored either by the registered default of 0 or by a later SetValue.
            get => ( int )this.GetValue( MagReadingCountProperty );

            set => this.SetValue( MagReadingCountProperty, value );
        }
    }
}
